// Stand-in for an ADR characterised as an event recorder: its state, serial number, measurements
// and queues of recorded events, answered through the 'E' sub-commands; while recording it also
// reports each sensor event live as a text line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;

namespace Tormera.Devices.DataCollection.Stubs
{
    public partial class StandInRecorder
    {
        private readonly Dictionary<EventRecorderQueue, int> _nextEvent = new Dictionary<EventRecorderQueue, int>();
        private readonly Dictionary<EventRecorderQueue, int> _lastEvent = new Dictionary<EventRecorderQueue, int>();
        private readonly Dictionary<EventRecorderQueue, int> _atMost = new Dictionary<EventRecorderQueue, int>();

        public EventRecorderMemoryState State { get; set; } = EventRecorderMemoryState.Ready;
        public byte ActiveSensors { get; set; } = 2;
        /// <summary>Progress of an erase, in tenths of a percent; null when there is none to report.</summary>
        public ushort? EraseProgress { get; set; }
        public uint SerialNumber { get; set; } = 1234567;
        public ushort BatteryMillivolts { get; set; } = 3300;
        public ushort FreeMemoryTenthsOfKilobytes { get; set; } = 12345;
        public byte[] FlashIdentification { get; set; } = { 0xEF, 0x40, 0x17 };
        public int FrequencyRatio { get; set; } = 732;
        public ushort FullScaleMillivolts { get; set; } = 3000;

        /// <summary>The most events the recorder puts in one reply.</summary>
        public int EventsPerReply { get; set; } = 50;

        public Dictionary<EventRecorderQueue, List<byte[]>> Queues { get; } = new Dictionary<EventRecorderQueue, List<byte[]>>
        {
            { EventRecorderQueue.SensorEvents, new List<byte[]>() },
            { EventRecorderQueue.SystemEvents, new List<byte[]>() },
        };

        /// <summary>
        /// Keeps a sensor event (five bytes, its id first) in the sensor queue and writes its line:
        /// the id in hex, the sensor letter and the time. False when the recorder is not recording.
        /// </summary>
        public bool RecordEvent(byte[] rawEvent, char sensor, TimeSpan time)
        {
            lock (_lock)
            {
                if (State != EventRecorderMemoryState.Recording) return false;
                Queues[EventRecorderQueue.SensorEvents].Add(rawEvent);
                WriteText(string.Format(CultureInfo.InvariantCulture, "{0:X2}{1}_{2:hh\\:mm\\:ss\\.ffffff}\r\n", rawEvent[0], sensor, time));
                return true;
            }
        }

        private void EventRecorder(byte[] data)
        {
            var subCommand = (EventSubCommands) data[0];
            var command = new[] { data[0] };
            switch (subCommand)
            {
                case EventSubCommands.GetState:
                    var state = new List<byte> { data[0], (byte) State, ActiveSensors };
                    if (EraseProgress.HasValue) state.AddRange(Bytes(EraseProgress.Value));
                    Reply('E', state.ToArray());
                    break;
                case EventSubCommands.StopRecording:
                    State = EventRecorderMemoryState.Ready;
                    Reply('E', command);
                    break;
                case EventSubCommands.StartRecording:
                    State = EventRecorderMemoryState.Recording;
                    Reply('E', command);
                    break;
                case EventSubCommands.FlushBuffers:
                    Reply('E', command);
                    break;
                case EventSubCommands.GetNumberOfEvents:
                    Reply('E', new[] { data[0], data[1] }.Concat(Bytes((uint) Queues[(EventRecorderQueue) data[1]].Count)).ToArray());
                    break;
                case EventSubCommands.GetFirstEvents:
                    var queue = (EventRecorderQueue) data[1];
                    _nextEvent[queue] = (int) data.ToUInt32(2);
                    _lastEvent[queue] = (int) data.ToUInt32(6);
                    _atMost[queue] = data.ToUInt16(10);
                    SendEvents(data[0], queue);
                    break;
                case EventSubCommands.GetNextEvents:
                    SendEvents(data[0], (EventRecorderQueue) data[1]);
                    break;
                case EventSubCommands.EraseAll:
                    foreach (var events in Queues.Values) events.Clear();
                    State = data[1] != 0 ? EventRecorderMemoryState.Recording : EventRecorderMemoryState.Ready;
                    Reply('E', new[] { data[0], data[1] });
                    break;
                case EventSubCommands.EraseFile:
                    Queues[(EventRecorderQueue) data[1]].Clear();
                    Reply('E', new[] { data[0], data[1] });
                    break;
                case EventSubCommands.GetBatteryVoltage:
                    Reply('E', command.Concat(Bytes(BatteryMillivolts)).ToArray());
                    break;
                case EventSubCommands.DeviceSerialNumber:
                    if (data.Length == 5) SerialNumber = data.ToUInt32(1);
                    Reply('E', new byte[] { data[0], 0 }.Concat(Bytes(SerialNumber)).ToArray());
                    break;
                case EventSubCommands.GetFreeMemory:
                    Reply('E', new byte[] { data[0], 0 }.Concat(Bytes(FreeMemoryTenthsOfKilobytes)).ToArray());
                    break;
                case EventSubCommands.GetFlashManufacturerId:
                    Reply('E', command.Concat(FlashIdentification).ToArray());
                    break;
                case EventSubCommands.GetLSEtoHSEFrequencyRatio:
                    Reply('E', command.Concat(Bytes((uint) FrequencyRatio)).ToArray());
                    break;
                case EventSubCommands.GetFullScaleVoltage:
                    Reply('E', command.Concat(Bytes(FullScaleMillivolts)).ToArray());
                    break;
                default:
                    Reply('?', new byte[0]);
                    break;
            }
        }

        /// <summary>
        /// The next events of the queue, at most as many as asked for and as fit one reply: the
        /// queue, the offset of the first event (four bytes), their count (two bytes), then five
        /// bytes an event. An empty block means the queue has been read.
        /// </summary>
        private void SendEvents(byte subCommand, EventRecorderQueue queue)
        {
            var first = _nextEvent.TryGetValue(queue, out var next) ? next : 0;
            var end = System.Math.Min(Queues[queue].Count, _lastEvent.TryGetValue(queue, out var last) ? last : int.MaxValue);
            var count = System.Math.Max(0, System.Math.Min(System.Math.Min(EventsPerReply, _atMost.TryGetValue(queue, out var most) ? most : 256), end - first));
            _nextEvent[queue] = first + count;
            var reply = new List<byte> { subCommand, (byte) queue };
            reply.AddRange(Bytes((uint) first));
            reply.AddRange(Bytes((ushort) count));
            foreach (var recorded in Queues[queue].Skip(first).Take(count)) reply.AddRange(recorded);
            Reply('E', reply.ToArray());
        }

        private static byte[] Bytes(ushort value)
        {
            var bytes = new byte[2];
            value.CopyToByteArray(bytes, 0);
            return bytes;
        }

        private static byte[] Bytes(uint value)
        {
            var bytes = new byte[4];
            value.CopyToByteArray(bytes, 0);
            return bytes;
        }
    }
}
