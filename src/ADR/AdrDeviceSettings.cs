/*
 * Holds the settings of one ADR device: a communications id kept in a field, and a setup object
 * that is built on first use and supplies the device group and device id. The first read of
 * StudyConfiguration builds a default setup and subscribes to its Changed event, which this object
 * re-raises with its own name prepended. SetSingleValue applies named string values one at a time.
 * ToXmlElement writes the com id and the setup back out in a form SetSingleValue can read. The
 * CopySettings pair moves values between settings objects and devices.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using log4net;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>The device settings class for ADR devices.</summary>
    public class AdrDeviceSettings : DeviceSettingsBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrDeviceSettings));
        /// <summary>
        /// Created by the StudyConfiguration getter on first read. ToXmlElement reads this field
        /// directly, so serializing before any read writes no setup child.
        /// </summary>
        private IAdrSetupFile _studyConfiguration;
        /// <summary>
        /// Starts at 1 to match the DefaultValue on ComId. CopySettingsFrom writes this field
        /// directly, so a copied value skips the range check.
        /// </summary>
        private int _comId = 1;
        /// <summary>
        /// A separate flag rather than a null check: once the setter has assigned a value,
        /// including null, the getter never rebuilds a default.
        /// </summary>
        private bool _studyConfigurationInitialized;

        /// <summary>
        /// Builds a default setup with site id, station number, arrays and sensors-per-array
        /// entries present and one active array.
        /// </summary>
        private void InitializeStudyConfiguration()
        {
            _studyConfiguration = new ADRSetupFile();
            _studyConfiguration.CreateIfNotPresent(SetupFileBaseIdentifier.SiteDetails);
            _studyConfiguration.SiteDetails.CreateIfNotPresent(SiteSetting.SiteId);
            _studyConfiguration.SiteDetails.CreateIfNotPresent(SiteSetting.StationNumber);
            _studyConfiguration.CreateIfNotPresent(SetupFileBaseIdentifier.ArraySettings);
            _studyConfiguration.ArraySettings.CreateIfNotPresent(ArraySettingsIdentifier.Arrays);
            _studyConfiguration.ArraySettings.CreateIfNotPresent(ArraySettingsIdentifier.SensorsPerArray);
            _studyConfiguration.ArraySettings.ActiveArrayCount = 1; // Default for ADR

            // The flag is set before the Changed hookup. A setter replacing the configuration also
            // sets it, and moves the subscription to the new configuration.
            _studyConfigurationInitialized = true;

            // Plain cast: if the setup type stops implementing IRaisesChanged, raisesChanged is null
            // and the next line throws.
            var raisesChanged = _studyConfiguration as IRaisesChanged;
            raisesChanged.Changed += StudyConfigurationChanged;
        }

        /// <summary>
        /// Forwards setup changes, prepending this class name to the reported setting name.
        /// </summary>
        private void StudyConfigurationChanged(object sender, SettingChangeEventArgs e)
        {
            RaiseChanged(this, e.PrependName(nameof(AdrDeviceSettings)));
        }

        /// <summary>
        /// SetSingleValue switches on these names. ToXmlElement writes the com id under
        /// ComIdTagName, but the setup element's tag comes from the setup object.
        /// </summary>
        private const string DeviceSettingsTagName = "AdrDeviceSettings";
        private const string ComIdTagName = "ComId";
        private const string AdrSetupFileTagName = "ADRSetupFile";

        [LocalizedCategory(typeof(IDevice), nameof(Resource.IdentificationCategory))]
        public override string DeviceGroup
        {
            // The device group is stored as the setup's site id; reading or writing it builds the
            // default setup first if none exists.
            get => StudyConfiguration.SiteDetails.SiteId;
            set => StudyConfiguration.SiteDetails.SiteId = value;
        }

        [LocalizedCategory(typeof(IDevice), nameof(Resource.IdentificationCategory))]
        public override string DeviceId
        {
            // The device id is stored as the setup's station number.
            get => StudyConfiguration.SiteDetails.StationNumber;
            set => StudyConfiguration.SiteDetails.StationNumber = value;
        }

        /// <summary>The com Id is the Id used for identification of the study.</summary>
        [DefaultValue(1)]
        public int ComId
        {
            get => _comId;
            set
            {
                // The accepted range is 1 to 65535 inclusive. For example, 0 or 65536 throws and
                // leaves the old value in place.
                if (value < 1 || value > 65535)
                {
                    throw new InvalidOperationException(AdrDeviceText.InvalidCommunicationsId);
                }

                _comId = value;
            }
        }

        /// <summary>The study configuration</summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IAdrSetupFile StudyConfiguration
        {
            get
            {
                if (!_studyConfigurationInitialized)
                {
                    InitializeStudyConfiguration();
                }

                return _studyConfiguration;
            }

            set
            {
                // Unsubscribing first stops the replaced setup from raising this object's Changed
                // event after the swap.
                if (_studyConfiguration is IRaisesChanged replaced) replaced.Changed -= StudyConfigurationChanged;
                _studyConfiguration = value;
                _studyConfigurationInitialized = true;
                if (value is IRaisesChanged added) added.Changed += StudyConfigurationChanged;
            }
        }

        /// <inheritdoc />
        protected override bool SetSingleValue(string name, string newValue)
        {
            // Returns false for an unknown name or an unparseable com id.
            var retVal = true;

            switch (name)
            {
                case ComIdTagName:
                    _logger.DebugFormat("Setting ComId to {0}", newValue);
                    try
                    {
                        // Only FormatException becomes false. An out-of-range id throws from the
                        // ComId setter, and other exceptions propagate.
                        ComId = int.Parse(newValue, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        retVal = false;
                    }

                    break;

                case AdrSetupFileTagName:
                    // Goes through the getter, so a default setup is built before loading if none
                    // exists. If the setup is not IXmlConvertible, nothing is loaded but true is
                    // still returned.
                    var xmlConvertible = StudyConfiguration as IXmlConvertible;
                    var doc = new XmlDocument();
                    var element = doc.CreateElement(AdrSetupFileTagName);
                    // The value is parsed as the inner XML of an ADRSetupFile wrapper element, and
                    // malformed markup throws here.
                    element.InnerXml = newValue;
                    xmlConvertible?.FromXmlElement(element);
                    break;

                default:
                    retVal = false;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Copies settings from an AdrDeviceSettings class or an AdrDevice class into this class.
        /// </summary>
        public override bool CopySettingsFrom(object source)
        {
            // From another settings object only the com id is copied.
            switch (source)
            {
                case AdrDeviceSettings settings:
                    _comId = settings._comId;
                    return true;
                // From a device, its identity and connection values are copied first, then the
                // recursive call copies the com id from the device's settings. It returns false if
                // those settings are null or not AdrDeviceSettings.
                case AdrDevice device when source is IDevice d:
                    if (d.DeviceSettings != null)
                    {
                        DeviceId = d.DeviceSettings.DeviceId;
                        DeviceGroup = d.DeviceSettings.DeviceGroup;
                        ChannelId = d.DeviceSettings.ChannelId;
                        ConnectionParameters = d.DeviceSettings.ConnectionParameters;
                    }

                    return CopySettingsFrom(device.DeviceSettings);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors CopySettingsFrom: a settings destination copies from this object. A device gets
        /// the identity values written, then its settings copy the com id from this object.
        /// </summary>
        public override bool CopySettingsTo(object destination)
        {
            switch (destination)
            {
                case AdrDeviceSettings settings:
                    return settings.CopySettingsFrom(this);
                case AdrDevice device:
                    device.DeviceSettings.DeviceId = DeviceId;
                    device.DeviceSettings.DeviceGroup = DeviceGroup;
                    device.DeviceSettings.ChannelId = ChannelId;
                    device.DeviceSettings.ConnectionParameters = ConnectionParameters;
                    return device.DeviceSettings.CopySettingsFrom(this);
                default:
                    return false;
            }
        }

        /// <inheritdoc />
        public override XmlElement ToXmlElement(XmlDocument document)
        {
            var element = document.CreateElement(DeviceSettingsTagName);

            var childElement = document.CreateElement(ComIdTagName);
            // Written with the invariant culture so SetSingleValue's invariant parse reads it
            // back.
            childElement.InnerText = _comId.ToString(CultureInfo.InvariantCulture);
            element.AppendChild(childElement);

            // Reads the field, not the property, so no default setup is created just to serialize.
            var xmlConvertible = _studyConfiguration as IXmlConvertible;
            if (xmlConvertible != null)
            {
                childElement = xmlConvertible.ToXmlElement(document);
                element.AppendChild(childElement);
            }

            return element;
        }
    }
}
