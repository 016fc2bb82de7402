using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.EventRecorder;
using Tormera.Devices.DataCollection.Stubs;
using Tormera.Devices.DataCollection.Tasks;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class EventRecorderTests
    {
        private readonly StandInRecorder _recorder = new StandInRecorder();
        private readonly AdrListener _listener;
        private readonly AdrSend _send;

        public EventRecorderTests()
        {
            // The channel is opened before the listener and sender take its input and output
            // streams.
            _recorder.Channel.Open();
            _listener = new AdrListener(_recorder.Channel.Input);
            _send = new AdrSend { OutputStream = _recorder.Channel.Output };
        }

        private List<byte[]> Fill(EventRecorderQueue queue, int count)
        {
            var events = _recorder.Queues[queue];
            // Each event is five bytes; the first byte cycles through 1 to 8 and the second is the
            // index, so with seven events the first bytes run 1, 2, 3, 4, 5, 6, 7.
            for (var i = 0; i < count; i++) events.Add(new byte[] { (byte) (1 + i % 8), (byte) i, 0, 0, 1 });
            return events;
        }

        [Fact]
        public void GetStateReadsStateActiveSensorsAndProgressWhenGiven()
        {
            _recorder.State = EventRecorderMemoryState.Erasing;
            _recorder.ActiveSensors = 4;
            // The erase progress is given in tenths of a percent: 457 is read as 45.7.
            _recorder.EraseProgress = 457;
            var task = new EventRecorderGetStateTask(_listener, _send);
            task.Execute();
            Assert.Equal(TaskStatus.Succeeded, task.Info.Status);
            Assert.Equal(EventRecorderMemoryState.Erasing, task.State);
            Assert.Equal(4, task.ActiveSensors);
            // The progress is compared to six decimal places, which allows for floating-point
            // rounding of 457 / 10.
            Assert.Equal(45.7, task.Progress.Value, 6);

            // Without an erase progress from the recorder, Progress is null rather than zero.
            _recorder.EraseProgress = null;
            task = new EventRecorderGetStateTask(_listener, _send);
            task.Execute();
            Assert.Null(task.Progress);
        }

        [Fact]
        public void SerialNumberIsSetThenRead()
        {
            // 3000123456 is above int.MaxValue, so the round trip checks that the serial number is
            // handled as an unsigned 32-bit value.
            var set = new EventRecorderSetSerialNumber(_listener, _send) { SerialNumber = 3000123456 };
            set.Execute();
            Assert.Equal(TaskStatus.Succeeded, set.Info.Status);
            Assert.Equal(3000123456u, _recorder.SerialNumber);

            var get = new EventRecorderGetSerialNumber(_listener, _send);
            get.Execute();
            Assert.Equal(3000123456u, get.SerialNumber);
        }

        [Fact]
        public void TimeIsReadThenSynchronizedToUtc()
        {
            _recorder.Clock = new DateTime(2025, 3, 1, 14, 5, 9);
            var get = new EventRecorderGetTimeTask(_listener, _send);
            get.Execute();
            // The time read may be up to two seconds after the clock that was set, allowing for
            // the time the exchange takes.
            Assert.InRange((get.Time - new DateTime(2025, 3, 1, 14, 5, 9)).TotalSeconds, 0, 2);

            // DefaultDateTimeProvider supplies the current time that the sync task sends.
            var sync = new EventRecorderSynchronizeTimeTask(_listener, _send, new DefaultDateTimeProvider());
            sync.Execute();
            Assert.Equal(TimeSynchronizationResult.TimeAdjustmentAccepted, sync.SynchronizationResult);
            // The recorder's clock ends up within two seconds of UTC now, so the time sent is UTC
            // and not local time.
            Assert.InRange((_recorder.Clock - DateTime.UtcNow).TotalSeconds, -2, 2);
        }

        [Fact]
        public void RetrieveDataReadsTheQueueOverSeveralRepliesWhileSensorLinesGoToTheSensorListener()
        {
            var queue = Fill(EventRecorderQueue.SensorEvents, 7);
            // With three events per reply, seven queued events plus the one recorded during the
            // read come back as 3, 3, 2 and then an empty reply that ends the read.
            _recorder.EventsPerReply = 3;
            _recorder.State = EventRecorderMemoryState.Recording;
            var sensors = new EventRecorderSensorEventListener();
            var live = new List<int>();
            sensors.OnSensorEvent = e => live.Add(e.EventId);
            // Data that the listener does not take as a reply is passed to the sensor listener, so
            // live sensor lines are handled while the read goes on.
            _listener.UnprocessedData += (s, e) => sensors.ProcessData(e.Value);

            var task = new EventRecorderRetrieveDataTask(_listener, _send);
            var blocks = new List<SensorEventArguments>();
            task.EventRecorderEventsRetrieved += (s, e) =>
            {
                blocks.Add(e);
                if (e.Offset == 0) _recorder.RecordEvent(new byte[] { 0x0F, 9, 9, 9, 9 }, 'A', new TimeSpan(0, 12, 34, 56, 781));
            };
            task.Execute();

            Assert.Equal(TaskStatus.Succeeded, task.Info.Status);
            // Offsets grow by the count of the previous block: 0, then 3, then 6, then 8, where
            // the empty block ends the read.
            Assert.Equal(new[] { 0, 3, 6, 8 }, blocks.Select(b => b.Offset));
            Assert.Equal(new[] { 3, 3, 2, 0 }, blocks.Select(b => b.Count));
            // The bytes of every event read, in order, equal the queue's contents, including the
            // event recorded during the read.
            Assert.Equal(queue.SelectMany(e => e), blocks.SelectMany(b => b.Events).SelectMany(e => e.Data));
            // Only the live line from RecordEvent reaches the sensor listener, with event id 0x0F.
            Assert.Equal(new[] { 0x0F }, live);
        }

        [Fact]
        public void TextAfterTheLastSensorEventOfAReadIsPassedOnAtOnce()
        {
            var sensors = new EventRecorderSensorEventListener();
            var live = new List<int>();
            var passedOn = new List<byte>();
            sensors.OnSensorEvent = e => live.Add(e.EventId);
            sensors.UnprocessedData += (s, e) => passedOn.AddRange(e.Value);

            // The line starts with the event id 0F; the text after it is not a sensor event.
            sensors.ProcessData(Encoding.ASCII.GetBytes("0FA_12:34:56.781234\r\nready\r\n"));

            Assert.Equal(new[] { 0x0F }, live);
            // The '\r' that ends the sensor line is taken with the event, and everything from the
            // '\n' on is passed on straight away instead of being held for a later read.
            Assert.Equal("\nready\r\n", Encoding.ASCII.GetString(passedOn.ToArray()));
        }

        [Fact]
        public void AnEmptyQueueIsReadInOneEmptyReply()
        {
            var task = new EventRecorderRetrieveDataTask(_listener, _send);
            var blocks = new List<SensorEventArguments>();
            task.EventRecorderEventsRetrieved += (s, e) => blocks.Add(e);
            task.Execute();
            Assert.Equal(TaskStatus.Succeeded, task.Info.Status);
            Assert.Equal(0, blocks.Single().Count);
            // Only one 'E' request is sent: the empty first reply ends the read.
            Assert.Equal(new[] { 'E' }, _recorder.Requests);
        }

        [Fact]
        public void ABlockOfTheWrongSizeIsDroppedAndTheRequestRetried()
        {
            var queue = Fill(EventRecorderQueue.SensorEvents, 2);
            // Two events announced, one sent: 13 bytes where 18 are due.
            _recorder.SendFrame('E', new byte[] { (byte) EventSubCommands.GetFirstEvents, 0, 0, 0, 0, 0, 2, 0 }.Concat(queue[0]).ToArray());
            _recorder.IgnoreRequests = 1;
            // A short message timeout lets the task give up on the ignored request quickly and
            // send it again.
            var task = new EventRecorderRetrieveDataTask(_listener, _send) { MessageTimeout = 1 };
            var events = new List<RawEvent>();
            task.EventRecorderEventsRetrieved += (s, e) => events.AddRange(e.Events);
            task.Execute();
            Assert.Equal(TaskStatus.Succeeded, task.Info.Status);
            // Both events still arrive in order, so the short block was dropped instead of being
            // taken as a partial read.
            Assert.Equal(queue.SelectMany(e => e), events.SelectMany(e => e.Data));
        }

        [Fact]
        public void OtherRequestsAreAnsweredAndRaisedWhileRepliesOfTheWrongSizeAreNot()
        {
            Fill(EventRecorderQueue.SystemEvents, 5);
            var seen = new List<object>();
            var all = new CountdownEvent(12);
            // Handlers run on the listener's thread, so the shared list is locked and each event
            // signals the countdown once.
            void Saw(object what)
            {
                lock (seen) seen.Add(what);
                all.Signal();
            }
            _listener.EventRecorderRecordingStarted += (s, e) => Saw("started");
            _listener.EventRecorderRecordingStopped += (s, e) => Saw("stopped");
            _listener.EventQueuesFlushed += (s, e) => Saw("flushed");
            _listener.EventRecorderNumberOfEventsResponse += (s, e) => Saw(e.Value);
            _listener.EventFileEraseStarted += (s, e) => Saw(e.Value);
            _listener.EventRecorderEraseAllStarted += (s, e) => Saw("erase all");
            _listener.EventRecorderBatteryVoltageResponse += (s, e) => Saw(e.Value);
            _listener.EventRecorderFreeMemoryResponse += (s, e) => Saw(e.Value);
            _listener.EventRecorderFlashInformationResponse += (s, e) => Saw(BitConverter.ToString(e.Value));
            _listener.EventRecorderFrequencyInformationResponse += (s, e) => Saw(e.Value);
            _listener.EventRecorderMCUVoltageResponse += (s, e) => Saw(e.Value);
            _listener.EventRecorderStateResponse += (s, e) => Saw(e.State);
            // The listener starts reading only after every handler is attached, so no reply is
            // missed.
            _listener.Start(this);

            // These four frames are injected before any request and are not of the size the
            // listener expects, so none of them may appear in seen.
            _recorder.SendFrame('E', new byte[] { (byte) EventSubCommands.GetState, 2, 2, 0 });
            _recorder.SendFrame('E', new byte[] { (byte) EventSubCommands.GetBatteryVoltage, 1 });
            _recorder.SendFrame('E', new byte[] { (byte) EventSubCommands.GetNumberOfEvents, 0, 1, 0, 0 });
            _recorder.SendFrame('E', new byte[] { (byte) EventSubCommands.FlushBuffers, 0 });
            _send.SendEventRecorderStartRecordingRequest();
            _send.SendEventRecorderRequestNumberOfEvents(EventRecorderQueue.SystemEvents);
            _send.SendEventRecorderEraseQueue(EventRecorderQueue.SystemEvents);
            _send.SendEventRecorderFlushBuffersRequest();
            _send.SendEventRecorderBatteryVoltageRequest();
            _send.SendEventRecorderFreeMemoryRequest();
            _send.SendEventRecorderFlashInformationRequest();
            _send.SendEventRecorderFrequencyInformationRequest();
            _send.SendEventRecorderMCUVoltageRequest();
            _send.SendEventRecorderStopRecordingRequest();
            _send.SendEventRecorderEraseAll();
            _send.SendEventRecorderStateRequest();

            // Waits up to five seconds for all twelve events before stopping the listener.
            Assert.True(all.Wait(5000));
            _listener.Stop(this);
            // The raised values follow the order of the requests: each reply is raised once and in
            // the order it was received, and none of the injected frames shows up.
            Assert.Equal(new object[] { "started", 5, EventRecorderQueue.SystemEvents, "flushed", 3.3f, 1234.5f, "EF-40-17", 732, 3f, "stopped", "erase all", EventRecorderMemoryState.Recording }, seen);
            Assert.Empty(_recorder.Queues[EventRecorderQueue.SystemEvents]);
        }
    }
}
