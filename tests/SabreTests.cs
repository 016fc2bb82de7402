/*
 * Tests SabreDevice against a StandInRecorder built in Sabre mode. It covers waking the unit when
 * the channel opens, ping, the screen-and-keyboard task and sensor and vehicle monitoring. It also
 * covers the tasks shared with ADR recorders, ComId settings in XML and which device metadata
 * accepts which channel. Each test builds the device through Connect, takes a task with GetCommand
 * and drives it. Replies are raised off the test thread, so the tests wait with
 * ScreenAndMonitorTests.WaitUntil before reading the concurrent queues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Tormera.Communications.Sabre;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Sabre;
using Tormera.Devices.DataCollection.Stubs;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol.Tasks;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    public class SabreTests
    {
        /// <summary>
        /// A time of day, 12:34:56.789 with zero days, used as a sensor timestamp that must come
        /// back unchanged in the event.
        /// </summary>
        private static readonly TimeSpan At = new TimeSpan(0, 12, 34, 56, 789);

        /// <summary>
        /// Sets the channel on the device before opening it. This is the same order that
        /// CreateDevice followed by Open uses in the last test, and both then expect the unit to be
        /// woken.
        /// </summary>
        private static SabreDevice Connect(StandInRecorder unit)
        {
            var device = new SabreDevice { Channel = unit.Channel };
            unit.Channel.Open();
            return device;
        }

        [Fact]
        public void OpeningTheConnectionWakesTheUnit()
        {
            var sabre = new StandInRecorder(sabre: true);
            Connect(sabre);
            Assert.True(sabre.Woken);
        }

        [Fact]
        public void PingIsTrueForASabreAndFalseForAUnitAnsweringItsVersion()
        {
            var sabre = new StandInRecorder(sabre: true);
            var ping = Connect(sabre).GetCommand<IPingTask>();
            ping.Execute(null);
            Assert.True(ping.PingResult);
            // After NegackRequests is set, the same ping task reports false. A recorder not in
            // Sabre mode also gives false, so only an accepted Sabre reply makes PingResult true.
            sabre.NegackRequests = 1;
            ping.Execute(null);
            Assert.False(ping.PingResult);

            var adr = Connect(new StandInRecorder()).GetCommand<IPingTask>();
            adr.Execute(null);
            Assert.False(adr.PingResult);
        }

        [Fact]
        public void TheScreenTaskShowsTheScreenAndSendsKeys()
        {
            var sabre = new StandInRecorder(sabre: true);
            var screen = Connect(sabre).GetCommand<ISabreScreenAndKeyboardTask>();
            var lines = new ConcurrentQueue<SabreUiEventArgs>();
            var cursors = new ConcurrentQueue<SabreCursorEventArgs>();
            var off = 0;
            screen.SabreUiLineUpdate += (s, e) => lines.Enqueue(e);
            screen.SabreUiCursorUpdate += (s, e) => cursors.Enqueue(e);
            screen.OnUiOff += (s, e) => off++;

            screen.StartInterface();
            // Starting the interface is expected to push all four screen lines and one cursor
            // update before any key is sent.
            ScreenAndMonitorTests.WaitUntil(() => lines.Count == 4 && cursors.Count == 1);
            screen.SendKey('H');
            screen.SendKey('I');
            // Each key adds one cursor update, so after 'H' and 'I' there are three, and the
            // cursor sits at column 2.
            ScreenAndMonitorTests.WaitUntil(() => cursors.Count == 3);
            Assert.Equal("HI", lines.Last().LineText.TrimEnd());
            Assert.Equal(2, cursors.Last().XPosition);

            // Escape makes the unit switch its screen off, raising OnUiOff once. StopInterface
            // afterwards leaves ScreenOn false.
            screen.SendKey((char) VirtualKey.Escape);
            ScreenAndMonitorTests.WaitUntil(() => off == 1);
            screen.StopInterface();
            Assert.False(sabre.ScreenOn);
        }

        [Fact]
        public void SensorLinesBecomeSensorEvents()
        {
            var sabre = new StandInRecorder(sabre: true);
            var monitor = Connect(sabre).GetCommand<IVehicleMonitor>();
            var events = new ConcurrentQueue<ISensorEventInfo>();
            int on = 0, off = 0;
            monitor.OnSensorEvent = events.Enqueue;
            monitor.MonitorOn = () => on++;
            monitor.MonitorOff = () => off++;

            monitor.StartMonitoring();
            // Sensor events flow only after monitoring has started and array 1 is enabled.
            // MonitorOn counts the unit accepting that request.
            monitor.MonitorEventsOnArray(1, true);
            ScreenAndMonitorTests.WaitUntil(() => on == 1);
            // SensorEvent returns whether the unit sent the line, so true here means monitoring is
            // on at the unit.
            Assert.True(sabre.SensorEvent(3, true, At));
            Assert.True(sabre.SensorEvent(3, false, At.Add(TimeSpan.FromSeconds(1))));
            ScreenAndMonitorTests.WaitUntil(() => events.Count == 2);
            var first = (SabreSensorEventInfo) events.First();
            Assert.Equal(new object[] { 3, true, At }, new object[] { first.Sensor, first.SensorOn, first.TimeStamp });
            Assert.False(events.Last().SensorOn);

            monitor.StopMonitoring();
            Assert.Equal(1, off);
            // After StopMonitoring, MonitorOff has fired once and the unit sends no more sensor
            // lines, so SensorEvent returns false.
            Assert.False(sabre.SensorEvent(3, true, At));
        }

        [Fact]
        public void ASensorLineSplitAcrossTwoReadsIsOneEvent()
        {
            var sabre = new StandInRecorder(sabre: true);
            var monitor = Connect(sabre).GetCommand<IVehicleMonitor>();
            var events = new ConcurrentQueue<ISensorEventInfo>();
            monitor.OnSensorEvent = events.Enqueue;
            monitor.StartMonitoring();
            monitor.MonitorEventsOnArray(1, true);

            // SplitNextReply makes the next reply arrive over two reads. The listener is expected
            // to join them and report sensor 7 exactly once.
            sabre.SplitNextReply = true;
            sabre.SensorEvent(7, true, At);
            ScreenAndMonitorTests.WaitUntil(() => events.Count == 1);
            Assert.Equal(7, events.Single().Sensor);
        }

        [Fact]
        public void ALineThatIsNoSensorLineGoesOnToTheVehicleListener()
        {
            var sabre = new StandInRecorder(sabre: true);
            var monitor = Connect(sabre).GetCommand<IVehicleMonitor>();
            var sensors = new ConcurrentQueue<ISensorEventInfo>();
            var vehicles = new ConcurrentQueue<IVehicleEventInfo>();
            monitor.OnSensorEvent = sensors.Enqueue;
            monitor.OnVehicleEvent = vehicles.Enqueue;
            monitor.StartMonitoring();
            monitor.MonitorVehiclesOnArray(1, true);

            // Only the filtered fields go into the vehicle line. That line does not parse as a
            // sensor line, so it must reach the vehicle listener, and the sensor queue stays
            // empty.
            var fields = new VehicleMonitorFilter { ArrivalTime = true, Nax = true, IndividualWheelbases = true };
            Assert.True(sabre.Vehicle(new StandInVehicle { Wheelbases = new int?[] { 31, 12 } }, fields));
            ScreenAndMonitorTests.WaitUntil(() => vehicles.Count == 1);
            // Two wheelbases mean three axles.
            Assert.Equal(3, ((AdrVehicleEventInfo) vehicles.Single()).AxleCount);
            Assert.Empty(sensors);

            monitor.StopMonitoring();
            Assert.False(sabre.Vehicle(new StandInVehicle(), fields));
        }

        [Fact]
        public void TheSharedTasksWorkBehindTheMessagePrefix()
        {
            // The unit clock starts three hours behind, so synchronizing must send an adjustment.
            // After that, the time read back is within two seconds of now.
            var sabre = new StandInRecorder(sabre: true) { Clock = DateTime.Now.AddHours(-3) };
            var device = Connect(sabre);
            var sync = device.GetCommand<ISynchronizeTimeTask>();
            sync.Execute(null);
            Assert.Equal(TimeSynchronizationResult.TimeAdjustmentAccepted, sync.SynchronizationResult);
            var time = device.GetCommand<IGetTimeTask>();
            time.Execute(null);
            Assert.InRange((time.Time - DateTime.Now).TotalSeconds, -2, 2);

            var list = device.GetCommand<IDirectoryListTask>();
            var entries = new List<IDirectoryEntryEventArgs>();
            list.OnDirectoryEntry += (s, e) => entries.Add(e);
            list.Execute(null);
            // The listing must report every file the unit holds, by name and in the same order.
            Assert.Equal(sabre.Files.Select(f => f.Name), entries.Select(e => e.FileName));

            var download = device.GetCommand<IMultipleFileDownloadTask>();
            byte[] bytes = null;
            download.OnFileDownloaded += (s, e) => bytes = e.TheFile.ToArray();
            // Only the first listed entry is downloaded, and its bytes must match what the unit
            // holds.
            download.Files = entries.Take(1).ToList();
            download.Execute(null);
            Assert.Equal(sabre.Files[0].Data, bytes);
        }

        [Fact]
        public void SettingsTakeTheComIdFromASettingAndKeepItInXml()
        {
            var settings = new SabreDeviceSettings();
            Assert.True(settings.SetValue("ComId", "12"));
            Assert.False(settings.SetValue("ComId", "twelve"));
            // SetValue accepts only the ComId key with a value that parses as a number. Anything
            // else returns false and leaves the stored 12 untouched, as the XML below shows.
            Assert.False(settings.SetValue("Name", "12"));
            var xml = settings.ToXmlElement(new XmlDocument());
            // ComId is the only element written, and FromXmlElement reads it back as the number
            // 12.
            Assert.Equal("<SabreDeviceSettings><ComId>12</ComId></SabreDeviceSettings>", xml.OuterXml);

            var read = new SabreDeviceSettings();
            read.FromXmlElement(xml);
            Assert.Equal(12, read.ComId);
        }

        [Fact]
        public void TheSabreUsbChannelIsForSabresOnly()
        {
            Assert.True(new AdrDeviceTypeMetadata().IsChannelSupported(new StandInRecorder().Channel));
            Assert.False(new AdrDeviceTypeMetadata().IsChannelSupported(new SabreUsbChannel()));
            // The ADR metadata accepts the recorder's channel but not a SabreUsbChannel, which the
            // Sabre metadata does accept.
            Assert.True(new SabreDeviceTypeMetadata().IsChannelSupported(new SabreUsbChannel()));

            var sabre = new StandInRecorder(sabre: true);
            // CreateDevice attaches the device before the channel is opened, so opening afterwards
            // still wakes the unit.
            var device = new SabreDeviceTypeMetadata().CreateDevice(sabre.Channel);
            sabre.Channel.Open();
            Assert.IsType<SabreDevice>(device);
            Assert.True(sabre.Woken);
        }
    }
}
