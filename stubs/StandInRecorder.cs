// Stand-in for an ADR traffic recorder (and, with sabre set, a Sabre) on its serial line: it parses
// each framed ADR 5.0 request written to its channel and answers from its own state - clock, setup
// objects, data settings, files, screen, monitors and event queues - the way AdrListener decodes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Stubs
{
    public partial class StandInRecorder
    {
        private const byte NoErrors = 0;
        private const byte NoSuchId = 2;
        private readonly object _lock = new object();
        private readonly Dictionary<string, byte[]> _objects = new Dictionary<string, byte[]>();
        private byte[] _received = new byte[0];
        private TimeSpan _clockOffset;

        /// <param name="sabre">A Sabre takes only requests behind the 3-byte message prefix, answers its
        /// identifier instead of a firmware version, and writes its screen and cursor the Sabre way.</param>
        public StandInRecorder(bool sabre = false)
        {
            IsSabre = sabre;
            Channel = new StubChannel(Receive);
            SetObject(new[] { (byte) SetupFileBaseIdentifier.FirmwareVersion, (byte) SetupDetail.Version }, Encoding.ASCII.GetBytes(sabre ? "S10.02" : "V5.10"));
            SetObject(new[] { (byte) SetupFileBaseIdentifier.SiteSettings, (byte) SiteSetting.SiteId }, Encoding.ASCII.GetBytes("SITE01"));
            SetObject(new[] { (byte) SetupFileBaseIdentifier.SiteSettings, (byte) SiteSetting.StationNumber }, Encoding.ASCII.GetBytes("0001"));
            AddStartingFiles();
        }

        public StubChannel Channel { get; }
        public bool IsSabre { get; }
        public ushort UnitId { get; set; } = 1;

        /// <summary>The command characters of the requests received, in order.</summary>
        public List<char> Requests { get; } = new List<char>();

        public DateTime Clock
        {
            get => DateTime.Now + _clockOffset;
            set => _clockOffset = value - DateTime.Now;
        }

        /// <summary>When false, clock writes are acknowledged but not kept.</summary>
        public bool KeepsTime { get; set; } = true;

        /// <summary>The next this-many requests get no reply.</summary>
        public int IgnoreRequests { get; set; }

        /// <summary>The next this-many requests are answered with a negative acknowledgement.</summary>
        public int NegackRequests { get; set; }

        /// <summary>The next reply goes out with a wrong CRC.</summary>
        public bool CorruptNextReply { get; set; }

        /// <summary>The data of the next this-many replies is cut to three bytes.</summary>
        public int TruncateReplies { get; set; }

        /// <summary>The next reply goes out in two pieces, the second once the first has been read.</summary>
        public bool SplitNextReply { get; set; }

        public Dictionary<ReadDataSetting, ushort> DataSettings { get; } = new Dictionary<ReadDataSetting, ushort>
        {
            { ReadDataSetting.SystemCurrent, 120 }, { ReadDataSetting.SolarCurrent, 35 }, { ReadDataSetting.ChargerCurrent, 0 },
            { ReadDataSetting.Temperature, 235 }, { ReadDataSetting.BatteryVoltage, 1250 },
            { ReadDataSetting.ADCInput1, 100 }, { ReadDataSetting.ADCInput2, 200 }, { ReadDataSetting.ADCInput3, 300 },
        };

        public void SetObject(byte[] path, byte[] value)
        {
            _objects[Key(path)] = value;
        }

        public byte[] GetObject(params byte[] path)
        {
            return _objects.TryGetValue(Key(path), out var value) ? value : null;
        }

        /// <summary>
        /// Sends a message of the recorder's own accord, as it would while monitoring.
        /// </summary>
        public void SendFrame(char command, byte[] data)
        {
            lock (_lock)
            {
                Reply(command, data);
            }
        }

        private void Receive(byte[] data)
        {
            lock (_lock)
            {
                _received = _received.Concat(data).ToArray();
                while (_received.Length > 0)
                {
                    var frame = AdrCommandWrapperDecoder.Decode(_received, 0);
                    if (frame.ResultCode == AdrCommandWrapper.ResultCodes.Incomplete) return;
                    if (frame.ResultCode == AdrCommandWrapper.ResultCodes.StartOfMessageWasNotFound)
                    {
                        _received = new byte[0];
                        return;
                    }

                    var next = frame.LastIndex >= 0 ? frame.LastIndex + 1 : frame.FirstIndex + 1;
                    // A Sabre only listens to frames behind its message prefix.
                    var prefixed = frame.FirstIndex >= 3;
                    _received = _received.Skip(next).ToArray();
                    if (frame.ResultCode == AdrCommandWrapper.ResultCodes.Valid && (prefixed || !IsSabre))
                    {
                        Handle(frame.Command[0], (ushort) frame.UnitCommId, frame.Data ?? new byte[0]);
                    }
                }
            }
        }

        private void Handle(char command, ushort unitId, byte[] data)
        {
            Requests.Add(command);
            if (unitId != UnitId) return;
            if (IgnoreRequests > 0)
            {
                IgnoreRequests--;
                return;
            }

            if (NegackRequests > 0)
            {
                NegackRequests--;
                Reply('?', new byte[0]);
                return;
            }

            switch (command)
            {
                case 'I': SetupObject(data); break;
                case 'D': DataSetting(data); break;
                case 'C': Reply('C', new byte[0]); break;
                case 'N': case 'X': Directory(command, data); break;
                case 'F': OpenFile(data); break;
                case 'G': FileBlock(data); break;
                case 'A': FileAttributes(data); break;
                case 'K': KillFile(data); break;
                case 'U': StartUpload(data); break;
                case 'S': UploadBlock(data); break;
                case 'V': Key(data[0]); break;
                case 'M': Monitor(data); break;
                case 'E': EventRecorder(data); break;
                default: Reply('?', new byte[0]); break;
            }
        }

        private void Reply(char command, byte[] data)
        {
            if (TruncateReplies > 0)
            {
                TruncateReplies--;
                data = data.Take(3).ToArray();
            }

            var message = new byte[8 + data.Length];
            message[0] = (byte) '#';
            message[1] = (byte) command;
            ((ushort) data.Length).CopyToByteArray(message, 2);
            UnitId.CopyToByteArray(message, 4);
            data.CopyTo(message, 6);
            new AdrCrc().AddCRCToMessage(message);
            if (CorruptNextReply)
            {
                CorruptNextReply = false;
                message[message.Length - 1] ^= 0xFF;
            }

            if (!SplitNextReply)
            {
                Channel.Replies.Write(message, 0, message.Length);
                return;
            }

            SplitNextReply = false;
            var half = message.Length / 2;
            Channel.Replies.Write(message, 0, half);
            Channel.Replies.WaitUntilRead();
            Channel.Replies.Write(message, half, message.Length - half);
        }

        #region Setup objects

        /// <summary>
        /// How many ids lead to an object's value: two, but three for a slot of the time change
        /// schedule and for the sensor mapping of one array.
        /// </summary>
        private static int Depth(byte[] ids)
        {
            if (ids[0] == (byte) SetupFileBaseIdentifier.ScheduledTimeChange) return 3;
            if (ids[0] == (byte) SetupFileBaseIdentifier.ArraySettings && ids.Length > 1 && ids[1] == (byte) ArraySettingsIdentifier.ArraySensorIdMapping) return 3;
            return 2;
        }

        private void SetupObject(byte[] data)
        {
            var request = data.Skip(1).ToArray();
            if (data[0] == (byte) SetupObjectDirection.Get)
            {
                // A whole top-level object is asked for by its id and the terminating 0 alone.
                var whole = request.Length == 2 && request[1] == 0;
                var path = request.Take(whole ? 1 : Depth(request)).ToArray();
                var value = whole ? Entries(path) : ReadObject(path);
                if (value == null)
                {
                    Reply('I', new[] { NoSuchId });
                    return;
                }

                // A slot of the schedule answers with its value alone, without its slot id.
                var encodedIds = path[0] == (byte) SetupFileBaseIdentifier.ScheduledTimeChange ? path.Take(2).ToArray() : path;
                Reply('I', new[] { (byte) SetupObjectDirection.Get }.Concat(Encode(encodedIds, value)).ToArray());
                return;
            }

            Reply('I', new[] { WriteEntries(new byte[0], request) ? NoErrors : NoSuchId });
        }

        /// <summary>
        /// Writes each id, length, value entry of a set under the path, following it down until
        /// the object's depth. A detail holds one entry a level; a whole top-level object holds
        /// one for each of its sub-objects.
        /// </summary>
        private bool WriteEntries(byte[] path, byte[] content)
        {
            var lengths = new SetupObjectLengthHandler();
            var written = true;
            for (var offset = 0; offset < content.Length;)
            {
                var ids = path.Concat(new[] { content[offset] }).ToArray();
                var length = lengths.ReadLength(content, offset + 1);
                offset += 1 + lengths.EncodedLength(length);
                var value = content.Skip(offset).Take(length).ToArray();
                offset += length;
                written &= ids.Length < Depth(ids) && value.Length > 1 ? WriteEntries(ids, value) : WriteObject(ids, value);
            }
            return written;
        }

        /// <summary>
        /// The id, length, value entries of the objects held under the path, those deeper down
        /// nested in the entry of their sub-object; null when none is held.
        /// </summary>
        private byte[] Entries(byte[] path)
        {
            var prefix = Key(path) + ".";
            var entries = new List<byte>();
            foreach (var id in _objects.Keys.Where(k => k.StartsWith(prefix)).Select(k => byte.Parse(k.Substring(prefix.Length).Split('.')[0])).Distinct().OrderBy(i => i))
            {
                var ids = path.Concat(new[] { id }).ToArray();
                entries.AddRange(Encode(new[] { id }, GetObject(ids) ?? Entries(ids)));
            }
            return entries.Count == 0 ? null : entries.ToArray();
        }

        private byte[] ReadObject(byte[] path)
        {
            if (IsClock(path)) return EncodeTime(Clock);
            if (path[0] == CurrentFileObject) return CurrentFileEntry();
            return GetObject(path);
        }

        private bool WriteObject(byte[] path, byte[] value)
        {
            if (IsClock(path))
            {
                if (KeepsTime) Clock = DecodeTime(value);
                return true;
            }

            if (path[0] == CurrentFileObject) return SelectCurrentFileType(value);
            if (path[0] == CloseFileObject) return CloseFile(value);
            SetObject(path, value);
            return true;
        }

        private static bool IsClock(byte[] path)
        {
            return path.Length == 2 && path[0] == (byte) SetupFileBaseIdentifier.RecorderSettings && path[1] == (byte) RecorderSettingsIdentifier.TimeSite;
        }

        private static byte[] Encode(byte[] ids, byte[] value)
        {
            var lengths = new SetupObjectLengthHandler();
            var encoded = value;
            foreach (var id in ids.Reverse())
            {
                encoded = new[] { id }.Concat(lengths.Length(encoded.Length)).Concat(encoded).ToArray();
            }
            return encoded;
        }

        /// <summary>Hour, minute, second, day, month, then the year high byte first.</summary>
        private static byte[] EncodeTime(DateTime time)
        {
            return new[] { (byte) time.Hour, (byte) time.Minute, (byte) time.Second, (byte) time.Day, (byte) time.Month, (byte) (time.Year >> 8), (byte) time.Year };
        }

        private static DateTime DecodeTime(byte[] value)
        {
            return new DateTime((value[5] << 8) + value[6], value[4], value[3], value[0], value[1], value[2]);
        }

        private static string Key(IEnumerable<byte> path)
        {
            return string.Join(".", path);
        }

        #endregion

        private void DataSetting(byte[] data)
        {
            var setting = (ReadDataSetting) data.ToUInt16(0);
            var id = data.Take(2).ToArray();
            if (setting == ReadDataSetting.DateTime && data.Length >= 9)
            {
                if (KeepsTime) Clock = new DateTime(2000 + data[7], data[6], data[5], data[2], data[3], data[4]);
                Reply('D', id);
            }
            else if (setting == ReadDataSetting.DateTime)
            {
                var now = Clock;
                Reply('D', id.Concat(new[] { (byte) now.Hour, (byte) now.Minute, (byte) now.Second, (byte) now.Day, (byte) now.Month, (byte) (now.Year % 100) }).ToArray());
            }
            else if (DataSettings.TryGetValue(setting, out var raw))
            {
                var value = new byte[2];
                raw.CopyToByteArray(value, 0);
                Reply('D', id.Concat(value).ToArray());
            }
            else
            {
                Reply('?', new byte[0]);
            }
        }
    }
}
