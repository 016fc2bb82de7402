/*
 * Tests the AdrDevice's request and reply handling against StandInRecorder: answers, silence,
 * negative acknowledgements, split and corrupted replies, and clock and setup-object exchanges.
 * Connect is shared with AdrFileTests. It gives a new device the recorder's channel and opens that
 * channel. Some tests skip the device and wire an AdrListener on the channel's Input and an
 * AdrSend on its Output themselves. This lets a task take a SteppingClock, or lets two tasks share
 * one listener. The last tests check frame encoding on its own, the device's value resolution, the
 * lookup of GUI controllers, and how new tasks pick up the channel's retry and timeout settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Core;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Stubs;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol.Tasks;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class AdrLinkTests
    {
        /// <summary>
        /// The device holds the channel before Open, which marks the channel Connected and raises
        /// AfterOpen.
        /// </summary>
        internal static AdrDevice Connect(StandInRecorder recorder)
        {
            var device = new AdrDevice { Channel = recorder.Channel };
            recorder.Channel.Open();
            return device;
        }

        [Fact]
        public void PingIsTrueWhenTheRecorderAnswersItsVersion()
        {
            var ping = Connect(new StandInRecorder()).GetCommand<IPingTask>();
            ping.Execute(null);
            Assert.True(ping.PingResult);
            Assert.Equal(TaskStatus.Completed, ping.Info.Status);
        }

        [Fact]
        public void PingFailsWhenNoReplyComesWithinTheRetries()
        {
            // The recorder ignores ten requests, more than the task tries. The channel's default
            // of 2 retries gives one first request plus two retries: 3 requests and 2 retry
            // events.
            var recorder = new StandInRecorder { IgnoreRequests = 10 };
            var ping = Connect(recorder).GetCommand<IPingTask>();
            var retries = 0;
            ((AdrTaskBase) ping).OnMessageRetry += (s, e) => retries++;
            ping.Execute(null);
            Assert.False(ping.PingResult);
            Assert.Equal(TaskStatus.Failed, ping.Info.Status);
            Assert.Equal(2, retries);
            Assert.Equal(3, recorder.Requests.Count);
        }

        [Fact]
        public void GetTimeReadsTheRecordersClock()
        {
            var recorder = new StandInRecorder { Clock = new DateTime(2025, 3, 1, 14, 5, 9) };
            var task = Connect(recorder).GetCommand<IGetTimeTask>();
            task.Execute(null);
            Assert.Equal(TaskStatus.Completed, task.Info.Status);
            Assert.InRange((task.Time - new DateTime(2025, 3, 1, 14, 5, 9)).TotalSeconds, 0, 2);
        }

        [Fact]
        public void SynchronizeTimeSetsTheRecordersClockFromThePc()
        {
            // The recorder is three hours behind the PC, so the sync has to change its clock.
            var recorder = new StandInRecorder { Clock = DateTime.Now.AddHours(-3) };
            var task = Connect(recorder).GetCommand<ISynchronizeTimeTask>();
            task.Execute(null);
            Assert.Equal(TimeSynchronizationResult.TimeAdjustmentAccepted, task.SynchronizationResult);
            // The recorder clock must end up within two seconds of the PC's local time.
            Assert.InRange((recorder.Clock - DateTime.Now).TotalSeconds, -2, 2);
        }

        [Fact]
        public void SynchronizeTimeSchedulesTheChangeWhenTheRecorderKeepsItsTime()
        {
            // With KeepsTime false the recorder does not take the new time at once. The task
            // reports a deferred result and writes the change into the ScheduledTimeChange object
            // instead.
            var recorder = new StandInRecorder { Clock = DateTime.Now.AddHours(-3), KeepsTime = false };
            var task = Connect(recorder).GetCommand<ISynchronizeTimeTask>();
            task.Execute(null);
            Assert.Equal(TimeSynchronizationResult.TimeAdjustmentAcceptedButDeferred, task.SynchronizationResult);
            var slot = new AdrTimeChangeDetail();
            // GetObject returns the stored raw object for these identifiers, and DecodeValue
            // parses it into the slot.
            slot.DecodeValue(recorder.GetObject((byte) SetupFileBaseIdentifier.ScheduledTimeChange, (byte) TriggerIdentifier.NextDateTimeTriggerData, 1));
            Assert.True(slot.Active);
            // The change is scheduled for the next midnight of the recorder's clock and moves it
            // on by about three hours.
            Assert.Equal(recorder.Clock.AddDays(1).Date, slot.At);
            Assert.InRange((slot.ChangeTo - slot.At).TotalHours, 2.9, 3.1);

            // A 10 s round trip for the get: the offset is the one at its middle, 3 h and 5 s.
            recorder = new StandInRecorder { Clock = DateTime.Now.AddHours(-3), KeepsTime = false };
            recorder.Channel.Open();
            var send = new AdrSend { OutputStream = recorder.Channel.Output };
            // The task is built by hand so it takes the SteppingClock, whose readings are 10 s
            // apart. The check below allows 4 to 7 seconds above three hours around the expected
            // 5.
            new ADRSynchronizeTimeTask(new AdrListener(recorder.Channel.Input), send, new SteppingClock(DateTime.Now, TimeSpan.FromSeconds(10))).Execute(null);
            slot.DecodeValue(recorder.GetObject((byte) SetupFileBaseIdentifier.ScheduledTimeChange, (byte) TriggerIdentifier.NextDateTimeTriggerData, 1));
            Assert.InRange((slot.ChangeTo - slot.At).TotalSeconds, 3 * 3600 + 4, 3 * 3600 + 7);
        }

        /// <summary>A PC clock that moves on by a step at each reading.</summary>
        internal class SteppingClock : IDateTimeProvider, ITime
        {
            private readonly TimeSpan _step;
            private DateTime _next;

            public SteppingClock(DateTime start, TimeSpan step)
            {
                _next = start;
                _step = step;
            }

            /// <summary>
            /// Now and both UtcNow forms draw on one sequence, so any mix of calls advances the
            /// same clock.
            /// </summary>
            public DateTime Now => Read();
            public DateTime UtcNow => Read();
            DateTime ITime.UtcNow() => Read();

            /// <summary>
            /// Returns the current value, then advances by one step. With start S and step T the
            /// readings are S, S+T, S+2T and so on.
            /// </summary>
            private DateTime Read()
            {
                _next += _step;
                return _next - _step;
            }
        }

        [Fact]
        public void FirmwareVersionIsRead()
        {
            var task = Connect(new StandInRecorder()).GetCommand<IGetFirmwareVersion>();
            task.Execute(null);
            // The firmware version comes back as the recorder's text V5.10.
            Assert.Equal("V5.10", task.FirmwareVersion);
        }

        [Fact]
        public void SetupObjectsAreWrittenAndReadById()
        {
            var recorder = new StandInRecorder();
            var device = Connect(recorder);
            var written = new AdrByteArray { Data = Encoding.ASCII.GetBytes("NORTH 12") };
            var set = device.GetCommand<AdrSetObjectTask>();
            // The id nests SiteSettings, then SiteId, around the value. The same nesting below
            // reads it back into a fresh AdrByteArray.
            set.Setting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.SiteSettings, new AdrObjectId<SiteSetting>(SiteSetting.SiteId, written));
            set.Execute(null);
            Assert.Equal(TaskStatus.Completed, set.Info.Status);

            var read = new AdrByteArray();
            var get = device.GetCommand<IAdrGetObjectTask>();
            get.Setting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.SiteSettings, new AdrObjectId<SiteSetting>(SiteSetting.SiteId, read));
            get.Execute(null);
            Assert.Equal("NORTH 12", Encoding.ASCII.GetString(read.Data));
        }

        [Fact]
        public void AnObjectTheRecorderDoesNotHaveIsNotSupported()
        {
            var get = Connect(new StandInRecorder()).GetCommand<IAdrGetObjectTask>();
            get.Setting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.RemoteSettings, new AdrObjectId<SetupDetail>(SetupDetail.Value, new AdrByteArray()));
            get.Execute(null);
            // An object the recorder lacks sets OperationNotSupported and fails the task.
            Assert.True(get.OperationNotSupported);
            Assert.Equal(TaskStatus.Failed, get.Info.Status);
        }

        [Fact]
        public void AFinishedSetupObjectTaskTakesNoLaterReplies()
        {
            var recorder = new StandInRecorder();
            recorder.Channel.Open();
            // Both tasks share one listener and one sender, so a reply meant for one could reach
            // the other.
            var listener = new AdrListener(recorder.Channel.Input);
            var send = new AdrSend { OutputStream = recorder.Channel.Output };
            var id = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.FirmwareVersion, new AdrObjectId<SetupDetail>(SetupDetail.Version, new AdrByteArray())).GetEncodedId();
            var first = new AdrSetupObjTask(SetupObjectDirection.Get, id, new TaskInfo(), listener, send);
            var raised = 0;
            first.OnSetupObjectData += (s, e) => raised++;
            first.Execute();
            var second = new AdrSetupObjTask(SetupObjectDirection.Get, id, new TaskInfo(), listener, send);
            second.Execute();
            Assert.Equal(TaskStatus.Completed, second.Info.Status);
            // The first task's handler fired once. The second task's reply raises nothing more on
            // the first, finished task.
            Assert.Equal(1, raised);
        }

        [Fact]
        public void CloseConnectionIsAcknowledged()
        {
            var recorder = new StandInRecorder();
            var task = Connect(recorder).GetCommand<ICloseConnectionTask>();
            task.Execute(null);
            Assert.Equal(TaskStatus.Success, task.Info.Status);
            // Requests records the command letter of each request sent.
            Assert.Equal('C', recorder.Requests.Single());
        }

        [Fact]
        public void ANegativeAcknowledgementFailsTheTaskWithoutRetrying()
        {
            // The recorder answers one request with a negative acknowledgement. The task fails on
            // it and sends nothing more.
            var recorder = new StandInRecorder { NegackRequests = 1 };
            var task = Connect(recorder).GetCommand<ICloseConnectionTask>();
            task.Execute(null);
            Assert.Equal(TaskStatus.Failed, task.Info.Status);
            Assert.Single(recorder.Requests);
        }

        [Fact]
        public void AReplySplitAcrossTwoReadsIsJoined()
        {
            var recorder = new StandInRecorder { SplitNextReply = true };
            var task = Connect(recorder).GetCommand<IGetFirmwareVersion>();
            task.Execute(null);
            // The reply arrives in two pieces yet is read as one, with a single request.
            Assert.Equal("V5.10", task.FirmwareVersion);
            Assert.Single(recorder.Requests);
        }

        [Fact]
        public void AReplyWithABadCrcIsReportedAndTheRequestResent()
        {
            // The corrupted reply is raised once on device.Listener.OnBadMessage, and the request
            // is sent again and succeeds.
            var recorder = new StandInRecorder { CorruptNextReply = true };
            var device = Connect(recorder);
            var task = device.GetCommand<IGetFirmwareVersion>();
            var badMessages = 0;
            device.Listener.OnBadMessage += (s, e) => badMessages++;
            task.Execute(null);
            Assert.Equal(1, badMessages);
            Assert.Equal(2, recorder.Requests.Count);
            Assert.Equal("V5.10", task.FirmwareVersion);
        }

        [Fact]
        public void AdrSendFramesARequestThatTheDecoderReadsBack()
        {
            var output = new MemoryStream();
            // Three prefix bytes come before the frame, so FirstIndex is 3. ComId 7 comes back as
            // UnitCommId, the command is D, and Temperature is encoded as the data {5, 0}.
            new AdrSend { ComId = 7, OutputStream = output, MessagePrefix = new byte[3] }.SendReadDataSetting(Common.ReadDataSetting.Temperature);
            var frame = AdrCommandWrapperDecoder.Decode(output.ToArray(), 0);
            Assert.Equal(AdrCommandWrapper.ResultCodes.Valid, frame.ResultCode);
            Assert.Equal(3, frame.FirstIndex);
            Assert.Equal("D", frame.Command);
            Assert.Equal(7, frame.UnitCommId);
            Assert.Equal(new byte[] { 5, 0 }, frame.Data);

            var corrupted = output.ToArray();
            // Flipping the low bit of byte 9 must make the decoder report InvalidCrc.
            corrupted[9] ^= 1;
            Assert.Equal(AdrCommandWrapper.ResultCodes.InvalidCrc, AdrCommandWrapperDecoder.Decode(corrupted, 0).ResultCode);
        }

        [Fact]
        public void TheDeviceResolvesItsOwnValuesAndPassesOthersOn()
        {
            var recorder = new StandInRecorder();
            var device = Connect(recorder);
            device.DeviceSettings.ComId = 3;
            // Channel and ComId are answered by the device itself, Info gives a new object on each
            // call, and FileTypes gives null.
            Assert.Same(recorder.Channel, device.GetValue("Channel"));
            Assert.Equal(3, device.GetValue<int>("ComId"));
            Assert.NotSame(device.GetValue("Info"), device.GetValue("Info"));
            Assert.Null(device.GetValue("FileTypes"));

            var resolver = new ResolverDictionary<string, string>();
            // Keys the device does not resolve itself, such as FileList, are passed to the
            // TaskResolver.
            device.TaskResolver = resolver;
            Assert.Same(resolver.GetValue("FileList"), device.GetValue("FileList"));
        }

        private class SetupController : DeviceControllerBase<AdrDevice>
        {
        }

        [Fact]
        public void GuiControllersAreTheOnesRegisteredUnderTheName()
        {
            // GetGuiController builds controllers through factories registered under a name. An
            // unregistered name gives null.
            ObjectFactory.Register<DeviceControllerBase<AdrDevice>>("AdrSetup", () => new SetupController());
            var device = new AdrDevice();
            Assert.IsType<SetupController>(device.GetGuiController("AdrSetup"));
            Assert.Null(device.GetGuiController("NoSuchWindow"));
        }

        [Fact]
        public void NewTasksTakeTheRetriesAndTimeoutOfASerialChannel()
        {
            var recorder = new StandInRecorder();
            // These settings replace the channel's default of 2 retries and a timeout of 1. A task
            // built afterwards copies 4 and 9.
            recorder.Channel.Settings = new RS232ChannelSettings { MessageRetries = 4, MessageTimeout = 9 };
            var task = (AdrTaskBase) Connect(recorder).GetCommand<IPingTask>();
            Assert.Equal(4, task.MessageRetries);
            Assert.Equal(9, task.MessageTimeout);
        }
    }
}
