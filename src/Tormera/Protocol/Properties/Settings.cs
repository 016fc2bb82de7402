using System.Configuration;

namespace Tormera.Protocol.Properties
{
    /// <summary>
    /// The protocol layer's logging switches, off unless the program's configuration turns them on.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings) Synchronized(new Settings());

        /// <summary>
        /// Logs every wait for a reply and every block of event recorder events.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool VerboseCommunicationsDump
        {
            get => (bool) this[nameof(VerboseCommunicationsDump)];
            set => this[nameof(VerboseCommunicationsDump)] = value;
        }
    }
}
