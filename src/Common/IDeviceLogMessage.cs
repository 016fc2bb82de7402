/*
 * A log message that carries the device it concerns, and that device can be set after creation.
 */
using Tormera.Communications;

namespace Tormera.Devices.DataCollection.Common
{
    public interface IDeviceLogMessage
    {
        IDevice Device { get; set; }
    }
}
