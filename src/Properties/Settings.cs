using System.Configuration;

namespace Tormera.Devices.DataCollection.Properties
{
    /// <summary>
    /// The library's logging switches, off unless the program's configuration turns them on.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings) Synchronized(new Settings());

        /// <summary>
        /// Logs each vehicle seen and each line the vehicle listener could not read.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool VerboseAdrVehicleListenerLogging
        {
            get => (bool) this[nameof(VerboseAdrVehicleListenerLogging)];
            set => this[nameof(VerboseAdrVehicleListenerLogging)] = value;
        }

        /// <summary>
        /// Logs the data the Sabre sensor listener receives and each sensor event it sees.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool VerboseSabreSensorListenerLogging
        {
            get => (bool) this[nameof(VerboseSabreSensorListenerLogging)];
            set => this[nameof(VerboseSabreSensorListenerLogging)] = value;
        }
    }
}
