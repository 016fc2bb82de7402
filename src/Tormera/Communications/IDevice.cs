using Tormera.Common;

namespace Tormera.Communications
{
    /// <summary>
    /// A device the program talks to through a channel. Its tasks are asked for by interface
    /// type; a task the device does not support comes back as a task that reports "not supported".
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// The device's key in the database.
        /// </summary>
        int Id { get; set; }

        DeviceSettingsBase DeviceSettings { get; set; }

        IChannel Channel { get; set; }

        TType GetCommand<TType>() where TType : ITormeraCommand;

        /// <summary>
        /// Null when no controller is registered for that window.
        /// </summary>
        IDeviceController GetGuiController(string guiElementName);
    }
}
