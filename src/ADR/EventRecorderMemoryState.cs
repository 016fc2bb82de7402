/*
 * States that the recorder's event memory can report: not ready, erasing, recording or ready.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public enum EventRecorderMemoryState
    {
        NotReady = 0,
        Erasing = 1,
        Recording = 2,
        Ready = 3,
    }
}
