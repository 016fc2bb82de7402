/*
 * What a monitor command targets: sensors, flows, arrays or channels, numbered from one.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public enum MonitorGroup
    {
        Sensors = 1, Flows = 2, Arrays = 3, Channels = 4
    }
}
