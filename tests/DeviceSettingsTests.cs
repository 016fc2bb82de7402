/*
 * Checks the device settings classes and their supporting types without any recorder: setting
 * values by name, XML round trips, change notification with property paths, copying between
 * settings and devices, validation, and null settings. It also covers the ADR and logging stub
 * metadata factories, the logging stub device's record of tasks and bytes, and the protocol
 * message texts. Each test builds its own objects and asserts on their results alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class DeviceSettingsTests
    {
        [Fact]
        public void SingleValuesAreSetByName()
        {
            var settings = new AdrDeviceSettings();

            // SetValue parses the text into the named property and reports success; 42 parses, so
            // it returns true.
            Assert.True(settings.SetValue("ComId", "42"));
            Assert.Equal(42, settings.ComId);
            // Text that does not parse and a name with no matching setting both give false and
            // change nothing.
            Assert.False(settings.SetValue("ComId", "forty"));
            Assert.False(settings.SetValue("Baud", "9600"));
            // 0 parses but is refused by the property with an exception, and the check below shows
            // that ComId keeps 42.
            Assert.Throws<InvalidOperationException>(() => settings.SetValue("ComId", "0"));
            Assert.Equal(42, settings.ComId);
        }

        [Fact]
        public void SettingsSurviveXml()
        {
            var settings = new AdrDeviceSettings { ComId = 7, DeviceGroup = "North 1", DeviceId = "0042" };
            settings.StudyConfiguration.RecorderData.VehicleMonitorFilters.Speed = true;
            settings.StudyConfiguration.ArraySettings.ArrayDetails[1].PrimaryDirection = 3;

            var restored = new AdrDeviceSettings();
            // The element written to a new XmlDocument is read into a new settings object, so
            // every value checked must have gone through the XML.
            restored.FromXmlElement(settings.ToXmlElement(new XmlDocument()));

            Assert.Equal(7, restored.ComId);
            Assert.Equal("North 1", restored.DeviceGroup);
            Assert.Equal("0042", restored.DeviceId);
            Assert.True(restored.StudyConfiguration.RecorderData.VehicleMonitorFilters.Speed);
            Assert.Equal(3, restored.StudyConfiguration.ArraySettings.ArrayDetails[1].PrimaryDirection);
        }

        [Fact]
        public void UntouchedStudyConfigurationIsLeftOutOfXml()
        {
            var element = new AdrDeviceSettings { ComId = 3 }.ToXmlElement(new XmlDocument());

            // Only ComId is written; unset strings and a study configuration that was never
            // changed produce no elements at all.
            Assert.Equal("<AdrDeviceSettings><ComId>3</ComId></AdrDeviceSettings>", element.OuterXml);
        }

        [Fact]
        public void ChangesInTheStudyConfigurationAreRaisedWithTheirPath()
        {
            var settings = new AdrDeviceSettings();
            var names = new List<string>();
            settings.Changed += (s, e) => names.Add(e.Name);

            settings.DeviceGroup = "Site";
            // Setting the same value a second time raises no change, so names gets one entry for
            // the two assignments.
            settings.DeviceGroup = "Site";
            settings.StudyConfiguration.RecorderData.VehicleMonitorFilters.Gap = true;

            // DeviceGroup is reported under the site id path of the study configuration, and
            // nested changes carry their full path from the settings class down.
            Assert.Equal(new[] { "AdrDeviceSettings.SiteDetails.SiteId", "AdrDeviceSettings.RecorderData.VehicleMonitorFilters.Gap" }, names);

            // A configuration put in its place is followed instead of the old one.
            var replaced = settings.StudyConfiguration;
            // Once replaced, the old configuration's changes must no longer be raised, while
            // changes in the new one are.
            settings.StudyConfiguration = new AdrDeviceSettings().StudyConfiguration;
            replaced.RecorderData.VehicleMonitorFilters.Speed = true;
            settings.StudyConfiguration.RecorderData.VehicleMonitorFilters.Headway = true;
            // Skip(2) passes over the two earlier names; only the Headway change follows, so the
            // Speed change on the replaced configuration was not raised.
            Assert.Equal("AdrDeviceSettings.RecorderData.VehicleMonitorFilters.Headway", names.Skip(2).Single());
        }

        [Fact]
        public void SettingsCopyToAndFromDevicesAndSettings()
        {
            var settings = new AdrDeviceSettings { ComId = 9, DeviceGroup = "G", DeviceId = "1", ChannelId = "COM1", ConnectionParameters = "9600" };
            var device = new AdrDevice();

            // CopySettingsTo returns true and fills the device's DeviceSettings with the group,
            // channel and ComId.
            Assert.True(settings.CopySettingsTo(device));
            Assert.Equal("G", device.DeviceSettings.DeviceGroup);
            Assert.Equal("COM1", device.DeviceSettings.ChannelId);
            Assert.Equal(9, device.DeviceSettings.ComId);

            var copy = new AdrDeviceSettings();
            // CopySettingsFrom reads the device's settings back, including the connection
            // parameters and device id.
            Assert.True(copy.CopySettingsFrom(device));
            Assert.Equal("1", copy.DeviceId);
            Assert.Equal("9600", copy.ConnectionParameters);
            Assert.Equal(9, copy.ComId);
            // Copying from settings of another type returns false.
            Assert.False(copy.CopySettingsFrom(new NullDeviceSettings()));
        }

        [Fact]
        public void SettingsNeedAChannel()
        {
            var failures = new List<string>();
            var settings = new AdrDeviceSettings();

            // Without a ChannelId validation fails and reports the field name through the
            // callback; the second call, with a channel set, adds nothing.
            Assert.False(settings.PerformValidation((name, message) => failures.Add(name), null));
            settings.ChannelId = "COM1";
            Assert.True(settings.PerformValidation((name, message) => failures.Add(name), null));
            // The single entry shows that ChannelId was the only failing field and that it was
            // reported once.
            Assert.Equal(new[] { "ChannelId" }, failures);
        }

        [Fact]
        public void NullDeviceSettingsAcceptNoValues()
        {
            var settings = new NullDeviceSettings();

            // NullDeviceSettings refuses every name, and its XML is an empty element.
            Assert.False(settings.SetValue("ComId", "1"));
            Assert.Equal("<NullDeviceSettings />", settings.ToXmlElement(new XmlDocument()).OuterXml);
        }

        [Fact]
        public void MetadataCreatesAdrDevicesOnStreamChannels()
        {
            var metadata = new AdrDeviceTypeMetadata();
            var channel = new LoggingStubChannel();

            // The device is created on the given channel, which the Same check below confirms.
            var device = metadata.CreateDevice(channel);

            Assert.Same(channel, device.Channel);
            Assert.Equal("Tormera ADR", metadata.DeviceTypeName);
            // A null channel is reported as unsupported, and creating a device on it throws
            // ArgumentException.
            Assert.False(metadata.IsChannelSupported(null));
            Assert.Throws<ArgumentException>(() => metadata.CreateDevice(null));
        }

        [Fact]
        public void LoggingStubMetadataAdjustsEachDeviceItCreates()
        {
            LoggingStubDevice adjusted = null;
            var channel = new LoggingStubChannel();

            // The callback passed to the metadata receives the device that CreateDevice returns.
            var device = new LoggingStubDeviceTypeMetadata(d => adjusted = d).CreateDevice(channel);

            Assert.Same(device, adjusted);
            Assert.Same(channel, device.Channel);
        }

        [Fact]
        public void LoggingStubDeviceRecordsTasksAndBytesSent()
        {
            var device = new LoggingStubDevice();

            device.GetCommand<IGetTimeTask>();
            // AdrSend writes a firmware version request to the stub channel's output, which the
            // device records as a sent message.
            new AdrSend { OutputStream = ((IStreamBasedChannel) device.Channel).Output }.GetFirmwareVersion();

            Assert.True(device.SawRequestFor<IGetTimeTask>());
            Assert.False(device.SawRequestFor<IDeleteFileTask>());
            // Exactly one message was sent, and it starts with '#'.
            Assert.Equal((byte) '#', Assert.Single(device.MessagesSent)[0]);
        }

        [Fact]
        public void ProtocolMessagesHaveTheirTexts()
        {
            var messages = new AdrProtocolMessageProvider();

            // The texts keep {0} and {1} placeholders to be filled with the counts by string
            // formatting.
            Assert.Equal("Directory listing contained invalid entries; {0} out of {1} files could not be downloaded.", messages.GetMessage("BadDirectoryEntries"));
            Assert.Equal("Too many bad directory entries received. Stopping download.", messages.GetMessage("TooManyBadEntries"));
        }
    }
}
