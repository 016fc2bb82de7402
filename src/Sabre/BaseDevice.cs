/*
 * Defines the settings, persistence mapping and type metadata for the Sabre device. The settings
 * hold a single integer ComId, defaulting to 1, which can be set from text and written out as XML.
 * The mapping stores SabreDevice in its own "Sabre" table keyed by DeviceId, and the metadata
 * registers the device type under the name "Sabre" with a stream-based channel.
 */
using System.Xml;

using Tormera.Communications;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.ADR;

using FluentNHibernate.Mapping;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Sabre
{

    public class SabreDeviceSettings : DeviceSettingsBase
    {
        public SabreDeviceSettings()
        {
            this.ComId = 1;
        }

        public int ComId { get; set; }

        /// <summary>
        /// Returns true only for the name "ComId" with text that parses as an invariant-culture
        /// integer: "12" sets ComId to 12, while "1.5" or any other name returns false and leaves
        /// ComId unchanged.
        /// </summary>
        protected override bool SetSingleValue(string name, string newValue)
        {
            var retVal = false;

            if (name == "ComId")
            {
                int comId;
                retVal = int.TryParse(newValue, System.Globalization.NumberStyles.Integer,
                                      System.Globalization.CultureInfo.InvariantCulture, out comId);
                if (retVal) this.ComId = comId;
            }

            return retVal;
        }

        public override bool CopySettingsFrom(object settings)
        {
            return true;
        }

        public override bool CopySettingsTo(object destination)
        {
            return true;
        }

        public override XmlElement ToXmlElement(XmlDocument document)
        {
            var deviceElement = document.CreateElement("SabreDeviceSettings");

            var comIdElement = document.CreateElement(nameof(this.ComId));
            // With the default value this yields
            // <SabreDeviceSettings><ComId>1</ComId></SabreDeviceSettings>, and invariant culture
            // keeps the digits independent of the machine's locale.
            comIdElement.InnerText = this.ComId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            deviceElement.AppendChild(comIdElement);

            return deviceElement; 
        }

        public override bool PerformValidation(ValidationFailureHandler failureHandler, IContext validationContext)
        {
            return true;
        }

    }

    public class SabreDeviceMap : SubclassMap<SabreDevice>
    {
        public SabreDeviceMap()
        {
            this.Table("Sabre");

            // Important! we declare this explicitly so that mapping is unique
            this.Extends(typeof(IDevice));

            // Important! we also need to tell Fluent NHibernate that this is a Lazy class
            this.Proxy(typeof(IDevice));
            
            this.KeyColumn("DeviceId");
        }
    }

    public class SabreDeviceTypeMetadata : GenericDeviceMetadata<SabreDevice, IStreamBasedChannel>
    {
        public SabreDeviceTypeMetadata()
            : base("Sabre")
        {
        }
    }
}
