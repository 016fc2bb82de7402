using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Stubs;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol.Tasks;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class AdrSettingsTests
    {
        private readonly StandInRecorder _recorder = new StandInRecorder { Clock = new DateTime(2026, 5, 4, 3, 2, 1) };
        private readonly AdrDevice _device;

        public AdrSettingsTests()
        {
            _device = AdrLinkTests.Connect(_recorder);
        }

        [Fact]
        public void DataSettingsAreReadInTheirUnits()
        {
            var task = _device.GetCommand<IDataSettingsTask>();
            task.AddAllDataTypes();
            var values = new Dictionary<ReadDataSetting, double>();
            var times = new List<DateTimeEventArgs>();
            // Each answer is stored under its setting, so if a setting were raised twice the later
            // value would overwrite the earlier one without failing the test.
            task.OnDataSetting += (s, e) => values[e.Setting] = e.Value;
            ((AdrDataSettingsTask) task).OnDateTime += (s, e) => times.Add(e);
            task.Execute(null);

            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            Assert.Equal(120, values[ReadDataSetting.SystemCurrent]);
            Assert.Equal(12.5, values[ReadDataSetting.BatteryVoltage]);
            Assert.Equal(23.5, values[ReadDataSetting.Temperature]);
            Assert.Equal(3.0, values[ReadDataSetting.ADCInput3]);
            // The recorder's time is accepted anywhere from zero to two seconds after the fixed
            // clock value, which allows for the time the exchange takes.
            Assert.InRange((times.Single().DateTime - new DateTime(2026, 5, 4, 3, 2, 1)).TotalSeconds, 0, 2);

            // Triggered again, the task raises each answer once; done, it takes no later replies.
            var raised = 0;
            // This handler is added only after the first run, so raised counts the answers from
            // the second run of this task plus anything the first task still raises while the
            // other task runs.
            task.OnDataSetting += (s, e) => raised++;
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            // A second task of the same kind runs on the same link; its replies must not be
            // counted by the first, already completed task.
            var other = _device.GetCommand<IDataSettingsTask>();
            other.AddAllDataTypes();
            other.Execute(null);
            Assert.Equal(8, raised);
        }

        [Fact]
        public void ASettingOfTheWrongLengthIsNotTakenAsAnAnswer()
        {
            // With replies cut short, no answer to the temperature request has the length the task
            // expects.
            _recorder.TruncateReplies = 3;
            var task = _device.GetCommand<IDataSettingsTask>();
            task.AddDataType(ReadDataSetting.Temperature);
            var values = 0;
            task.OnDataSetting += (s, e) => values++;
            task.Execute(null);

            Assert.Equal(0, values);
            Assert.Equal(TaskStatus.Failed, task.Info.Status);
            Assert.Equal(Common.Resource.NO_RESPONSE, task.Info.StatusText);
            // Three requests were sent in total, so the task repeats the request before it fails
            // with NO_RESPONSE instead of accepting a short reply.
            Assert.Equal(3, _recorder.Requests.Count);
        }

        [Fact]
        public void TheConfigurationIsReadIntoTheDevicesSetupFile()
        {
            var task = _device.GetCommand<IGetConfiguration>();
            var progress = new List<ProgressEventArgs>();
            task.OnProgressUpdate += (s, e) => progress.Add(e);
            task.Execute(null);

            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            // The task's Settings is the device's own StudyConfiguration object and not a copy, so
            // reading the configuration fills in the device's setup file in place.
            var file = (IAdrSetupFile) task.Settings;
            Assert.Same(_device.DeviceSettings.StudyConfiguration, file);
            Assert.Equal("SITE01", file.SiteDetails.SiteId);
            // The device id is also taken from the recorder during the read, and is set on
            // DeviceSettings rather than in the setup file.
            Assert.Equal("0001", _device.DeviceSettings.DeviceId);
            Assert.NotEmpty(progress);
        }

        [Fact]
        public void ASentConfigurationIsReadBack()
        {
            _device.GetCommand<IGetConfiguration>().Execute(null);
            // DeviceGroup is sent to the recorder as the site id, which the check against the
            // SiteSettings object below relies on.
            _device.DeviceSettings.DeviceGroup = "NORTH";
            // The event record timeout and the remote settings travel only in whole-object steps.
            ((RawObjectBlock) _device.DeviceSettings.StudyConfiguration.RecorderData[RecorderSettingsIdentifier.EventRecordTimeout]).Data = new byte[] { 0x2A };
            ((RawObjectBlock) ((ADRSetupFile) _device.DeviceSettings.StudyConfiguration)[SetupFileBaseIdentifier.RemoteSettings]).Data = new byte[] { 3, 2, 0x12, 0x34 };
            // Sending takes the objects from the setup file that the get task filled in above.
            var send = _device.GetCommand<ISendConfiguration>();
            send.Execute(null);
            Assert.Equal(TaskStatus.Completed, send.Info.Status);
            Assert.Equal("NORTH", Encoding.ASCII.GetString(_recorder.GetObject((byte) SetupFileBaseIdentifier.SiteSettings, (byte) SiteSetting.SiteId)));
            Assert.Equal(new byte[] { 0x2A }, _recorder.GetObject((byte) SetupFileBaseIdentifier.RecorderSettings, (byte) RecorderSettingsIdentifier.EventRecordTimeout));

            var file = new ADRSetupFile();
            // A blank setup file takes the place of the one that was sent, so every value checked
            // afterwards must have come back from the recorder.
            _device.DeviceSettings.StudyConfiguration = file;
            _device.GetCommand<IGetConfiguration>().Execute(null);
            Assert.Equal("NORTH", _device.DeviceSettings.DeviceGroup);
            Assert.Equal("0001", _device.DeviceSettings.DeviceId);
            Assert.Equal(new byte[] { 0x2A }, ((RawObjectBlock) file.RecorderData[RecorderSettingsIdentifier.EventRecordTimeout]).Data);
            // The raw remote-settings bytes come back unchanged, proving the whole-object path
            // both ways.
            Assert.Equal(new byte[] { 3, 2, 0x12, 0x34 }, ((RawObjectBlock) file[SetupFileBaseIdentifier.RemoteSettings]).Data);
        }

        [Fact]
        public void ARefusedObjectFailsTheSend()
        {
            _device.DeviceSettings.DeviceGroup = "NORTH";
            _recorder.NegackRequests = 1;
            var send = _device.GetCommand<ISendConfiguration>();
            send.Execute(null);
            Assert.Equal(TaskStatus.Failed, send.Info.Status);
            // Only one request appears in the log, so the send stops at the first refused object
            // and sends no others.
            Assert.Single(_recorder.Requests);
        }
    }
}
