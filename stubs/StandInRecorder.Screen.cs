// Stand-in for an ADR traffic recorder: its 4-line remote screen, driven by keys, and its live
// monitors, which write sensor and vehicle lines while they are on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Stubs
{
    /// <summary>A vehicle the stand-in recorder sees; null values are written as unknown.</summary>
    public class StandInVehicle
    {
        public int Array { get; set; } = 1;
        public bool Reverse { get; set; }
        public TimeSpan ArrivalTime { get; set; } = new TimeSpan(12, 34, 56);
        public int? Speed { get; set; }
        public int?[] Wheelbases { get; set; } = new int?[0];
    }

    public partial class StandInRecorder
    {
        private const int ScreenWidth = 20;
        private readonly char[][] _screen = Enumerable.Range(0, 4).Select(i => new string(' ', ScreenWidth).ToCharArray()).ToArray();
        private int _row;
        private int _column;
        private bool _sensorMonitor;
        private readonly HashSet<int> _vehicleMonitors = new HashSet<int>();

        public bool ScreenOn { get; private set; }

        /// <summary>A Sabre has seen the key that wakes it.</summary>
        public bool Woken { get; private set; }

        public string ScreenLine(int line) => new string(_screen[line]);

        private void Key(byte key)
        {
            Reply('V', new byte[0]);
            if ((VirtualKey) key == VirtualKey.Null)
            {
                Woken = true;
                return;
            }

            // Any key lights a dark screen, which is then sent whole; StartUi sends it again.
            if (!ScreenOn || (VirtualKey) key == VirtualKey.StartUi)
            {
                ScreenOn = true;
                for (var line = 0; line < _screen.Length; line++) SendLine(line);
                if (!IsSabre) Reply('T', new[] { (byte) UICursorType.Underscore });
                SendCursor();
                return;
            }

            switch ((VirtualKey) key)
            {
                case VirtualKey.Escape:
                    ScreenOn = false;
                    Reply('O', new byte[0]);
                    return;
                case VirtualKey.Enter:
                    _row = (_row + 1) % _screen.Length;
                    _column = 0;
                    break;
                case VirtualKey.Left:
                    _column = Math.Max(0, _column - 1);
                    break;
                case VirtualKey.Right:
                    _column = Math.Min(ScreenWidth - 1, _column + 1);
                    break;
                case VirtualKey.Backspace:
                    _column = Math.Max(0, _column - 1);
                    _screen[_row][_column] = ' ';
                    SendLine(_row);
                    break;
                default:
                    if (key <= (byte) VirtualKey.StartUi || key >= (byte) VirtualKey.Delete) return;
                    _screen[_row][_column] = (char) key;
                    SendLine(_row);
                    _column = Math.Min(ScreenWidth - 1, _column + 1);
                    break;
            }
            SendCursor();
        }

        private void SendLine(int line)
        {
            var text = Encoding.ASCII.GetBytes(_screen[line]);
            if (IsSabre)
            {
                Reply('l', new[] { (byte) line, (byte) 0, (byte) text.Length }.Concat(text).ToArray());
            }
            else
            {
                Reply('L', new[] { (byte) line }.Concat(text).ToArray());
            }
        }

        private void SendCursor()
        {
            if (IsSabre)
            {
                Reply('p', new[] { (byte) _column, (byte) _row, (byte) 0, (byte) SabreCursorType.Normal });
            }
            else
            {
                Reply('P', new[] { (byte) _row, (byte) _column });
            }
        }

        /// <summary>
        /// Sensors report on the sensor group, or on the arrays as filtered events; vehicles on
        /// the arrays as per-vehicle records. 255 stands for every sensor or array.
        /// </summary>
        private void Monitor(byte[] data)
        {
            var group = (MonitorGroup) data[0];
            var events = (MonitorEventType) data[2];
            var enable = data[3] != 0;
            if (group == MonitorGroup.Sensors || (group == MonitorGroup.Arrays && events == MonitorEventType.Filtered))
            {
                _sensorMonitor = enable;
            }
            else if (group == MonitorGroup.Arrays && events == MonitorEventType.PerVehicleRecords)
            {
                if (data[1] == 255) _vehicleMonitors.Clear();
                if (enable) _vehicleMonitors.Add(data[1]);
                else _vehicleMonitors.Remove(data[1]);
            }
            Reply('M', new byte[0]);
        }

        /// <summary>Writes the sensor's line while sensor monitoring is on; false when it is off.</summary>
        public bool SensorEvent(int sensor, bool on, TimeSpan time)
        {
            lock (_lock)
            {
                if (!_sensorMonitor) return false;
                var line = IsSabre
                    ? string.Format(CultureInfo.InvariantCulture, " {0:00}{1}_{2:hh\\:mm\\:ss\\.ffffff}_{3:X8}\r\n", sensor, on ? '^' : 'v', time, (uint) time.Ticks)
                    : string.Format(CultureInfo.InvariantCulture, "S{0:00}{1} {2:hh\\:mm\\:ss\\.ff}\r\n", sensor, on ? '+' : '-', time);
                WriteText(line);
                return true;
            }
        }

        /// <summary>
        /// Writes the vehicle's record, with the fields the recorder is set to report, while its
        /// array is monitored; false when it is not.
        /// </summary>
        public bool Vehicle(StandInVehicle vehicle, VehicleMonitorFilter fields)
        {
            lock (_lock)
            {
                if (!_vehicleMonitors.Contains(vehicle.Array)) return false;
                var record = new StringBuilder();
                if (fields.ArrivalTime) record.AppendFormat(CultureInfo.InvariantCulture, " {0:hh\\:mm\\:ss}", vehicle.ArrivalTime);
                if (fields.FlowInformation) record.AppendFormat(CultureInfo.InvariantCulture, " {0,2}{1}", vehicle.Array, vehicle.Reverse ? '-' : '+');
                if (fields.Speed) record.Append(" " + Number(vehicle.Speed, 3));
                if (fields.Nax) record.Append(" " + Number(vehicle.Wheelbases.Length + 1, 2));
                if (fields.IndividualWheelbases)
                {
                    for (var i = 0; i < 13; i++) record.Append(" " + Number(i < vehicle.Wheelbases.Length ? vehicle.Wheelbases[i] : null, 4));
                }
                // Each field follows a separator space: the record starts at its first field.
                if (record.Length > 0) record.Remove(0, 1);
                WriteText(record + "\r\n");
                return true;
            }
        }

        private static string Number(int? value, int width)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture).PadLeft(width) : new string('-', width);
        }

        /// <summary>Writes the line, in two pieces when SplitNextReply is set.</summary>
        private void WriteText(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            var first = SplitNextReply ? bytes.Length / 2 : bytes.Length;
            Channel.Replies.Write(bytes, 0, first);
            if (!SplitNextReply) return;
            SplitNextReply = false;
            Channel.Replies.WaitUntilRead();
            Channel.Replies.Write(bytes, first, bytes.Length - first);
        }
    }
}
