/*
 * Selects which of the recorder's two event queues a request targets: sensor events or system
 * events.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public enum EventRecorderQueue
    {
        SensorEvents = 0,
        SystemEvents = 1,
    }
}
