using System;
using System.Globalization;
using System.Xml;
using Tormera.Communications;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    /// <summary>The device settings class for ADR 6000 devices.</summary>
    public class Adr6000DeviceSettings : DeviceSettingsBase
    {
        private const string DeviceNameTagName = "DeviceName";
        private const string CollectFilesSinceTagName = "CollectFilesSince";

        /// <summary>
        /// The device's address as it goes into a url: host, or host and port.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Files modified after this time count as new; it moves on as files are downloaded.
        /// </summary>
        public DateTime CollectFilesSince { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The configuration last read from the device. It is not saved with the settings.
        /// </summary>
        public ADR6000ConfigurationPackage ConfigurationPackage { get; set; }

        /// <inheritdoc />
        protected override bool SetSingleValue(string name, string newValue)
        {
            switch (name)
            {
                case DeviceNameTagName:
                    DeviceName = newValue;
                    return true;
                case CollectFilesSinceTagName:
                    if (!DateTime.TryParse(newValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var since)) return false;
                    CollectFilesSince = since;
                    return true;
                default:
                    return false;
            }
        }

        public override bool CopySettingsFrom(object settings)
        {
            if (!(settings is Adr6000DeviceSettings source)) return false;
            DeviceName = source.DeviceName;
            CollectFilesSince = source.CollectFilesSince;
            ConfigurationPackage = source.ConfigurationPackage;
            return true;
        }

        public override bool CopySettingsTo(object destination)
        {
            return destination is Adr6000DeviceSettings settings && settings.CopySettingsFrom(this);
        }

        /// <inheritdoc />
        public override XmlElement ToXmlElement(XmlDocument document)
        {
            var element = base.ToXmlElement(document);

            var name = document.CreateElement(DeviceNameTagName);
            name.InnerText = DeviceName ?? string.Empty;
            element.AppendChild(name);

            var since = document.CreateElement(CollectFilesSinceTagName);
            since.InnerText = CollectFilesSince.ToString("s", CultureInfo.InvariantCulture);
            element.AppendChild(since);

            return element;
        }
    }
}
