using Tormera.Communications;

namespace Tormera.Common
{
    /// <summary>
    /// The controller behind one of a device's windows.
    /// </summary>
    public interface IDeviceController
    {
        IDevice Device { get; }
    }

    public abstract class DeviceControllerBase<TDevice> : IDeviceController where TDevice : IDevice
    {
        public TDevice Device { get; set; }

        IDevice IDeviceController.Device => Device;
    }
}
