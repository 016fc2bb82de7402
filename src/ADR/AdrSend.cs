/*
 * Builds and writes every outgoing ADR request. Each public method lays out its arguments in a
 * byte array and passes it, with a command character, to SendMessage. SendMessage adds the header
 * and CRC, then writes the frame under a lock. Setup objects go as 'I'; file work as 'N', 'X',
 * 'F', 'G', 'A', 'K', 'U' and 'S'; keys as 'V'; monitors as 'M'; data settings as 'D'; closing as
 * 'C'; and event recorder commands as 'E' followed by a sub-command byte. FileReference builds the
 * fixed-width medium-and-name field that several file commands share, and Join concatenates two
 * arrays.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Frames each request and writes it to OutputStream: '#', the command character, the data
    /// length and ComId (two bytes each, little-endian), the data, then the CRC of the data
    /// (AdrCrc). A request uses the command character of the reply AdrListener decodes for it.
    /// MessagePrefix, when set, is written in front of every frame.
    /// </summary>
    public class AdrSend : IAdrSend
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrSend));
        /// <summary>
        /// Write and Flush of one frame happen together under this lock, so frames written from
        /// different threads do not interleave on the stream.
        /// </summary>
        private readonly object _writeLock = new object();

        /// <summary>
        /// Only its low 16 bits go into a frame, so 65537 is sent as 1.
        /// </summary>
        public long ComId { get; set; } = 1;

        public Stream OutputStream { get; set; }

        /// <summary>
        /// The same stream as OutputStream, exposed read-only.
        /// </summary>
        public Stream OutputTo => OutputStream;

        /// <summary>
        /// Null means that no prefix is written.
        /// </summary>
        public byte[] MessagePrefix { get; set; }

        #region Setup objects

        public void GetFirmwareVersion()
        {
            // Only the id path of this object is sent.
            var firmwareVersion = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.AdrSetup,
                new AdrObjectId<SetupDetail>(SetupDetail.FirmwareVersion, new AdrByteArray()));
            GetSetupObject(firmwareVersion.GetEncodedId());
        }

        /// <summary>
        /// objectId is the id path of the object, as GetEncodedId gives it.
        /// </summary>
        public bool GetSetupObject(byte[] objectId)
        {
            return SendSetupObject(objectId, SetupObjectDirection.Get);
        }

        /// <summary>
        /// The data is the direction byte, then for a set the object's encoded value, and for a get
        /// its id path.
        /// </summary>
        public bool SendSetupObject(byte[] objectData, SetupObjectDirection direction)
        {
            // For example, a get with a two-byte id path yields three data bytes, the direction
            // byte first.
            return SendMessage('I', Join(new[] { (byte) direction }, objectData));
        }

        #endregion

        #region Files

        public bool SendNewDirectoryRequest(FileTypeFlag typesOfFiles, FileAttribute attributesSet, FileAttribute attributesCleared)
        {
            // Six bytes: the file types, then the attributes that must be set and those that must
            // be clear, two bytes each.
            var data = new byte[6];
            ((ushort) typesOfFiles).CopyToByteArray(data, 0);
            ((ushort) attributesSet).CopyToByteArray(data, 2);
            ((ushort) attributesCleared).CopyToByteArray(data, 4);
            return SendMessage('N', data);
        }

        public bool SendNextDirectoryRequest()
        {
            // An empty 'X' asks for the next entry; a single byte 1 asks for the same entry again.
            return SendMessage('X', new byte[0]);
        }

        /// <summary>
        /// Asks for the last entry again.
        /// </summary>
        public bool SendRepeatDirectoryRequest()
        {
            return SendMessage('X', new byte[] { 1 });
        }

        public bool SendOpenFile(string filename, byte media)
        {
            return SendMessage('F', FileReference(filename, media));
        }

        public bool SendGetFileBlock(long offset, long blockSize)
        {
            // The offset is cut to four bytes. The size is capped at the maximum block size before
            // it is cut to two, so a blockSize of long.MaxValue goes out as the maximum block
            // size.
            var data = new byte[6];
            ((uint) offset).CopyToByteArray(data, 0);
            ((ushort) Math.Min(blockSize, Constants.MAX_FILE_BLOCK_SIZE)).CopyToByteArray(data, 4);
            return SendMessage('G', data);
        }

        public bool SendSetFileAttributes(string filename, byte media, FileAttribute attributesSet, FileAttribute attributesCleared)
        {
            var attributes = new byte[4];
            ((ushort) attributesSet).CopyToByteArray(attributes, 0);
            ((ushort) attributesCleared).CopyToByteArray(attributes, 2);
            // The file reference comes first, then the set and cleared attributes.
            return SendMessage('A', Join(FileReference(filename, media), attributes));
        }

        public void KillFile(AdrDirectoryEntryEventArgs file)
        {
            SendMessage('K', FileReference(file.FileName, Convert.ToByte(file.MediumIndex)));
        }

        public void SendStartUploadFile(FileTypeFlag fileType, byte media, string filename)
        {
            var type = new byte[2];
            ((ushort) fileType).CopyToByteArray(type, 0);
            // Here the two-byte file type comes before the file reference.
            SendMessage('U', Join(type, FileReference(filename, media)));
        }

        public void SendFileBlock(long offset, byte[] data)
        {
            var position = new byte[4];
            ((uint) offset).CopyToByteArray(position, 0);
            // The four-byte offset comes before the block's bytes.
            SendMessage('S', Join(position, data));
        }

        #endregion

        #region Keys, monitors and data settings

        public bool SendVirtualKey(VirtualKey key)
        {
            return SendVirtualKey((byte) key, ShiftState.None);
        }

        public bool SendVirtualKey(VirtualKey key, ShiftState shift)
        {
            return SendVirtualKey((byte) key, shift);
        }

        public bool SendVirtualKey(byte key)
        {
            return SendVirtualKey(key, ShiftState.None);
        }

        public bool SendVirtualKey(byte key, ShiftState shift)
        {
            // Two bytes: the key code, then the shift state.
            return SendMessage('V', new[] { key, (byte) shift });
        }

        public bool SendMonitorsCommand(MonitorGroup type, byte whoToMonitor, MonitorEventType events, bool enable)
        {
            // Four bytes: group, whom to monitor, the events, and 1 or 0 for enable.
            return SendMessage('M', new[] { (byte) type, whoToMonitor, (byte) events, enable ? (byte) 1 : (byte) 0 });
        }

        public bool SendReadDataSetting(ReadDataSetting dataToRequest)
        {
            var data = new byte[2];
            ((ushort) dataToRequest).CopyToByteArray(data, 0);
            return SendMessage('D', data);
        }

        /// <summary>
        /// The fields follow the id in the order of the clock reply (hour, minute, second, day,
        /// month, year), then the force flag.
        /// </summary>
        public bool SendWriteDateTime(bool forceChange, byte year, byte month, byte day, byte hour, byte minute, byte second)
        {
            // Uses the same 'D' command and setting id as
            // SendReadDataSetting(ReadDataSetting.DateTime), followed by seven more bytes.
            var data = new byte[9];
            ((ushort) ReadDataSetting.DateTime).CopyToByteArray(data, 0);
            data[2] = hour;
            data[3] = minute;
            data[4] = second;
            data[5] = day;
            data[6] = month;
            data[7] = year;
            data[8] = forceChange ? (byte) 1 : (byte) 0;
            return SendMessage('D', data);
        }

        public bool CloseComms()
        {
            return SendMessage('C', new byte[0]);
        }

        /// <summary>
        /// A key that changes nothing, which wakes a unit whose interface is asleep.
        /// </summary>
        public void WakeUpUnit()
        {
            SendVirtualKey(VirtualKey.Null);
        }

        #endregion

        #region Event recorder

        public void SendEventRecorderStateRequest()
        {
            SendEventRecorderCommand(EventSubCommands.GetState);
        }

        public void SendEventRecorderStopRecordingRequest()
        {
            SendEventRecorderCommand(EventSubCommands.StopRecording);
        }

        public void SendEventRecorderStartRecordingRequest()
        {
            SendEventRecorderCommand(EventSubCommands.StartRecording);
        }

        public void SendEventRecorderFlushBuffersRequest()
        {
            SendEventRecorderCommand(EventSubCommands.FlushBuffers);
        }

        public void SendEventRecorderRequestNumberOfEvents(EventRecorderQueue queue)
        {
            SendEventRecorderCommand(EventSubCommands.GetNumberOfEvents, (byte) queue);
        }

        /// <summary>
        /// Data: queue, first and last event (four bytes each) and the most events per reply (two
        /// bytes).
        /// </summary>
        public void SendEventRecorderGetFirst(EventRecorderQueue queue, int first = 0, int last = int.MaxValue, int returnAtMost = 256)
        {
            // With the defaults, the queue byte is followed by 0, 2147483647 and 256. A
            // returnAtMost above 65535 wraps, so 65536 is sent as 0.
            var data = new byte[11];
            data[0] = (byte) queue;
            ((uint) first).CopyToByteArray(data, 1);
            ((uint) last).CopyToByteArray(data, 5);
            ((ushort) returnAtMost).CopyToByteArray(data, 9);
            SendEventRecorderCommand(EventSubCommands.GetFirstEvents, data);
        }

        public void SendEventRecorderGetNext(EventRecorderQueue queue)
        {
            SendEventRecorderCommand(EventSubCommands.GetNextEvents, (byte) queue);
        }

        public void SendEventRecorderEraseAll(bool startRecordingOnCompletion = true)
        {
            // One byte: 1 to start recording once erasing ends, otherwise 0.
            SendEventRecorderCommand(EventSubCommands.EraseAll, startRecordingOnCompletion ? (byte) 1 : (byte) 0);
        }

        public void SendEventRecorderEraseQueue(EventRecorderQueue queue, bool startRecordingOnCompletion = true)
        {
            // The queue byte comes before the restart flag.
            SendEventRecorderCommand(EventSubCommands.EraseFile, (byte) queue, startRecordingOnCompletion ? (byte) 1 : (byte) 0);
        }

        public void SendEventRecorderBatteryVoltageRequest()
        {
            SendEventRecorderCommand(EventSubCommands.GetBatteryVoltage);
        }

        public void SendEventRecorderSerialRequest()
        {
            SendEventRecorderCommand(EventSubCommands.DeviceSerialNumber);
        }

        /// <summary>
        /// The serial number request with the new number (four bytes) sets it.
        /// </summary>
        public void SendEventRecorderSetSerialRequest(uint newSerial)
        {
            var data = new byte[4];
            newSerial.CopyToByteArray(data, 0);
            // Same sub-command as the plain serial request; only its four data bytes set it apart.
            SendEventRecorderCommand(EventSubCommands.DeviceSerialNumber, data);
        }

        public void SendEventRecorderFreeMemoryRequest()
        {
            SendEventRecorderCommand(EventSubCommands.GetFreeMemory);
        }

        public void SendEventRecorderFlashInformationRequest()
        {
            SendEventRecorderCommand(EventSubCommands.GetFlashManufacturerId);
        }

        public void SendEventRecorderFrequencyInformationRequest()
        {
            SendEventRecorderCommand(EventSubCommands.GetLSEtoHSEFrequencyRatio);
        }

        public void SendEventRecorderMCUVoltageRequest()
        {
            SendEventRecorderCommand(EventSubCommands.GetFullScaleVoltage);
        }

        /// <summary>
        /// An 'E' message: the sub-command byte, then its data.
        /// </summary>
        private void SendEventRecorderCommand(EventSubCommands subCommand, params byte[] data)
        {
            // With no data, the message is the sub-command byte alone.
            SendMessage('E', Join(new[] { (byte) subCommand }, data));
        }

        #endregion

        /// <summary>
        /// False when there is no output stream or writing to it fails.
        /// </summary>
        private bool SendMessage(char command, byte[] data)
        {
            // Read once, so the null check and the write use the same stream even if OutputStream
            // is set in the meantime.
            var output = OutputStream;
            if (output == null)
            {
                _logger.WarnFormat("No output stream to send command {0} on.", command);
                return false;
            }

            // For example, 6 data bytes give a message of MinimumMessageLength + 6 bytes, with the
            // header fields and the CRC filling the rest.
            var message = new byte[AdrProtocolConstants.MinimumMessageLength + data.Length];
            message[0] = (byte) '#';
            message[AdrProtocolConstants.CommandCharOffset] = (byte) command;
            ((ushort) data.Length).CopyToByteArray(message, AdrProtocolConstants.MessageLengthOffset);
            ((ushort) ComId).CopyToByteArray(message, AdrProtocolConstants.MessageCommunicationIdOffset);
            data.CopyTo(message, AdrProtocolConstants.MessageDataOffset);
            // The CRC is added before the prefix is joined on, so the prefix never enters it.
            new AdrCrc().AddCRCToMessage(message);

            var frame = Join(MessagePrefix ?? new byte[0], message);
            try
            {
                lock (_writeLock)
                {
                    output.Write(frame, 0, frame.Length);
                    output.Flush();
                }
            }
            catch (IOException exception)
            {
                // Only an IOException turns into false; any other exception from the stream
                // reaches the caller.
                _logger.Warn(string.Format("Command {0} could not be sent.", command), exception);
                return false;
            }

            // The hex dump, prefix included, is logged only after a successful write and only when
            // the verbose communications setting is on.
            if (Tormera.Protocol.Properties.Settings.Default.VerboseCommunicationsDump)
            {
                _logger.DebugFormat("Sent {0}", frame.ToHexString());
            }
            return true;
        }

        /// <summary>
        /// The medium, then the file name in ASCII, padded with NULs to its fixed length.
        /// </summary>
        private static byte[] FileReference(string filename, byte media)
        {
            // One medium byte plus a fixed-width name field. A shorter name leaves trailing zero
            // bytes, a longer one is cut to MAX_FILENAME_LEN, and non-ASCII characters become '?'
            // under Encoding.ASCII.
            var data = new byte[1 + Constants.MAX_FILENAME_LEN];
            data[0] = media;
            var length = Math.Min(filename.Length, Constants.MAX_FILENAME_LEN);
            Encoding.ASCII.GetBytes(filename, 0, length, data, 1);
            return data;
        }

        private static byte[] Join(byte[] first, byte[] second)
        {
            var joined = new byte[first.Length + second.Length];
            first.CopyTo(joined, 0);
            second.CopyTo(joined, first.Length);
            return joined;
        }
    }
}
