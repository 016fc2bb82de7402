/*
 * Reasons a file can be invalid, and the three outcomes of a time synchronization, including an
 * accepted but deferred change.
 */
namespace Tormera.Devices.DataCollection.Tasks
{
    public enum InvalidFileReason
    {
        ZeroLength, NegackFromADR, Unknown
    }

    public enum TimeSynchronizationResult
    {
        TimeAdjustmentDenied,
        TimeAdjustmentAccepted,
        TimeAdjustmentAcceptedButDeferred
    }
}
