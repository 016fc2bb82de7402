/*
 * Tests the ADR screen-and-keyboard task, the monitor task and the vehicle monitor against a
 * StandInRecorder, and the vehicle listener's parsing of raw text. Replies are read by an
 * AdrListener and raised as events into concurrent queues, so each test waits on a queue count
 * before asserting. The monitor-task test builds the listener and sender by hand so it can see
 * acknowledgement and timeout answers. The other tests go through AdrLinkTests.Connect and
 * GetCommand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Stubs;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class ScreenAndMonitorTests
    {
        /// <summary>Replies are raised on the listener's thread: waits up to five seconds for them.</summary>
        internal static void WaitUntil(Func<bool> condition)
        {
            // A condition still false when the time runs out fails the assertion rather than
            // blocking the test.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        [Fact]
        public void TheMonitorTaskSendsTheCommandAndReportsTheAnswer()
        {
            var recorder = new StandInRecorder();
            recorder.Channel.Open();
            var listener = new AdrListener(recorder.Channel.Input);
            var send = new AdrSend { OutputStream = recorder.Channel.Output };
            var answers = new ConcurrentQueue<ResponseState>();
            // Turns on per-vehicle records for array 2. Success means the unit acknowledged, after
            // which a vehicle on that array must be sent.
            var on = new AdrMonitorTask(MonitorGroup.Arrays, 2, MonitorEventType.PerVehicleRecords, true, new Tormera.Common.TaskInfo(), listener, send);
            on.OnMonitorResponse += (s, state) => answers.Enqueue(state);
            on.Execute();
            Assert.Equal(Tormera.Common.TaskStatus.Success, on.Info.Status);
            Assert.True(recorder.Vehicle(new StandInVehicle { Array = 2 }, new ADR.Setup.VehicleMonitorFilter { Speed = true }));

            // With requests ignored and MessageTimeout set to 1, the off request gets no reply and
            // the task ends in Fail.
            recorder.IgnoreRequests = 3;
            var off = new AdrMonitorTask(MonitorGroup.Arrays, 2, MonitorEventType.PerVehicleRecords, false, new Tormera.Common.TaskInfo(), listener, send) { MessageTimeout = 1 };
            off.OnMonitorResponse += (s, state) => answers.Enqueue(state);
            off.Execute();
            Assert.Equal(Tormera.Common.TaskStatus.Fail, off.Info.Status);
            // Each Execute adds one answer: Ack for the first task and NoResponse for the
            // timed-out one.
            Assert.Equal(new[] { ResponseState.Ack, ResponseState.NoResponse }, answers.ToArray());
        }

        [Fact]
        public void TheScreenTaskShowsTheScreenAndSendsKeys()
        {
            var recorder = new StandInRecorder();
            var screen = AdrLinkTests.Connect(recorder).GetCommand<IScreenAndKeyboardTask>();
            var lines = new ConcurrentQueue<AdrUILineEventArgs>();
            var positions = new ConcurrentQueue<CursorPositionEventArgs>();
            var types = new ConcurrentQueue<CursorTypeEventArgs>();
            var off = 0;
            screen.LineUpdated += (s, e) => lines.Enqueue(e);
            screen.CursorPositionChanged += (s, e) => positions.Enqueue(e);
            screen.CursorTypeChanged += (s, e) => types.Enqueue(e);
            screen.OnUiOff += (s, e) => off++;

            screen.StartMonitoring();
            screen.Execute(null);
            // Execute is expected to bring up four lines, one cursor position and a single cursor
            // type, an enabled underscore.
            WaitUntil(() => lines.Count == 4 && positions.Count == 1);
            Assert.Equal(LcdCursorType.Enabled | LcdCursorType.Underscore, types.Single().CursorType);
            screen.SendKey('H');
            screen.SendKey((char) VirtualKey.Enter);
            screen.SendKey('I');
            WaitUntil(() => positions.Count == 4);
            Assert.Equal(new[] { "H", "I" }, lines.Skip(4).Select(l => l.LineText.TrimEnd()));
            Assert.Equal(1, lines.Last().LineNumber);
            Assert.Equal((1, 1), (positions.Last().X, positions.Last().Y));

            // A line shorter than the screen is shown as it comes.
            recorder.SendFrame('L', new byte[] { 3, (byte) 'O', (byte) 'K' });
            WaitUntil(() => lines.Count == 7);
            Assert.Equal((3, "OK"), (lines.Last().LineNumber, lines.Last().LineText));

            screen.SendKey((char) VirtualKey.Escape);
            WaitUntil(() => off == 1);
            screen.StopMonitoring();
            Assert.False(recorder.ScreenOn);
        }

        [Fact]
        public void TheVehicleMonitorReportsVehiclesAndSensorsUntilItIsTurnedOff()
        {
            var recorder = new StandInRecorder();
            var device = AdrLinkTests.Connect(recorder);
            var fields = device.DeviceSettings.StudyConfiguration.RecorderData.VehicleMonitorFilters;
            // The recorder builds its vehicle lines from these same filter fields, so the fields
            // switched on here decide what the monitor must parse.
            fields.ArrivalTime = fields.FlowInformation = fields.Speed = fields.Nax = fields.IndividualWheelbases = true;
            var monitor = device.GetCommand<IVehicleMonitor>();
            var vehicles = new ConcurrentQueue<IVehicleEventInfo>();
            var sensors = new ConcurrentQueue<ISensorEventInfo>();
            var on = 0;
            monitor.OnVehicleEvent = vehicles.Enqueue;
            monitor.OnSensorEvent = sensors.Enqueue;
            monitor.MonitorOn = () => on++;

            monitor.StartMonitoring();
            monitor.MonitorVehiclesOnArray(2, true);
            monitor.MonitorEventsOnArray(2, true);
            // Two MonitorOn calls are expected: one for vehicles and one for sensor events on
            // array 2.
            WaitUntil(() => on == 2);
            Assert.True(recorder.Vehicle(new StandInVehicle { Array = 2, Reverse = true, Speed = 87, Wheelbases = new int?[] { 310, null } }, fields));
            Assert.True(recorder.SensorEvent(4, true, new TimeSpan(0, 8, 15, 30, 250)));
            WaitUntil(() => vehicles.Count == 1 && sensors.Count == 1);

            var vehicle = (AdrVehicleEventInfo) vehicles.Single();
            Assert.Equal(new TimeSpan(12, 34, 56), vehicle.ArrivalTime);
            Assert.Equal("Rev", vehicle.Direction);
            // Wheelbases 310 and null make three axles, the null staying null in Wheelbase2.
            // Reverse is reported as "Rev", and the arrival time as 12:34:56.
            Assert.Equal(new int?[] { 2, 87, 3, 310, null }, new[] { vehicle.Array, vehicle.Speed, vehicle.AxleCount, vehicle.Wheelbase1, vehicle.Wheelbase2 });
            var sensor = (AdrSensorEventInfo) sensors.Single();
            Assert.Equal(new object[] { 4, true, new TimeSpan(0, 8, 15, 30, 250) }, new object[] { sensor.Sensor, sensor.SensorOn, sensor.TimeStamp });

            monitor.StopMonitoring();
            // Once monitoring stops, neither vehicle lines nor sensor lines are sent.
            Assert.False(recorder.Vehicle(new StandInVehicle { Array = 2 }, fields));
            Assert.False(recorder.SensorEvent(4, false, TimeSpan.Zero));
        }

        [Fact]
        public void FieldsTheFilterDropsAreNotReported()
        {
            var recorder = new StandInRecorder();
            var device = AdrLinkTests.Connect(recorder);
            var fields = device.DeviceSettings.StudyConfiguration.RecorderData.VehicleMonitorFilters;
            fields.ArrivalTime = fields.Speed = fields.Nax = fields.IndividualWheelbases = true;
            var monitor = device.GetCommand<IVehicleMonitor>();
            var vehicles = new ConcurrentQueue<IVehicleEventInfo>();
            monitor.OnVehicleEvent = vehicles.Enqueue;
            monitor.StartMonitoring();
            monitor.MonitorVehiclesOnArray(1, true);

            // The fields are switched off after monitoring starts, so the line carries only speed
            // and axle count. The missing arrival time then reads as TimeSpan.MinValue and the
            // wheelbase list is empty.
            fields.ArrivalTime = fields.IndividualWheelbases = false;
            recorder.Vehicle(new StandInVehicle { Speed = 64, Wheelbases = new int?[] { 250 } }, fields);
            WaitUntil(() => vehicles.Count == 1);
            var vehicle = (AdrVehicleEventInfo) vehicles.Single();
            Assert.Equal(new int?[] { 64, 2 }, new[] { vehicle.Speed, vehicle.AxleCount });
            Assert.Equal(TimeSpan.MinValue, vehicle.ArrivalTime);
            Assert.Empty(vehicle.Wheelbase);
        }

        [Fact]
        public void TheVehicleListenerReadsBelowZeroTemperatures()
        {
            var vehicles = new List<IVehicleEventInfo>();
            var listener = new AdrVehicleEventListener(new VehicleMonitorFilter { Speed = true, RoadTemperature = true }) { OnVehicleEvent = vehicles.Add };

            // Three CRLF-ended lines, each holding a speed and a road temperature separated by
            // spaces. A leading minus must be read as part of the number, giving -5 and -12.
            listener.ProcessData(Encoding.ASCII.GetBytes(" 64  -5\r\n 70 -12\r\n 81  21\r\n"));

            Assert.Equal(new int?[] { -5, -12, 21 }, vehicles.Select(v => ((AdrVehicleEventInfo) v).RoadTemperature));
        }
    }
}
