/*
 * Outcome of polling a device: aborted, succeeded or failed.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public enum DevicePollStatus
    {
        Aborted,
        Succeeded,
        Failed
    }
}
