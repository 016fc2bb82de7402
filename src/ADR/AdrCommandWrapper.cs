/*
 * Parses one framed message from a raw byte buffer into an AdrCommandWrapper. Decode scans from a
 * start index for the start byte, then reads the command character, payload length, unit
 * communication id, payload and trailing CRC, each only when the buffer holds enough bytes. The
 * ResultCode goes from StartOfMessageWasNotFound to Incomplete, and then to Valid, InvalidCrc or
 * another failure code. FirstIndex and LastIndex tell the caller where the frame sits, so the rest
 * of a stream buffer can be decoded next. AdrCrc checks the framed bytes.
 */
using System;
using System.Linq;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public class AdrCommandWrapper
    {
        /// <summary>
        /// Decode reports only one code per frame: the first failure met, or Incomplete when the
        /// buffer ends before the CRC bytes.
        /// </summary>
        public enum ResultCodes
        {
            StartOfMessageWasNotFound,
            Incomplete,
            InvalidCommandCharacter,
            InvalidCrc,
            InvalidUnitCommId,
            InvalidSize,
            Valid
        }

        /// <summary>
        /// These defaults are what Decode returns for a null or empty buffer, a start index past
        /// the end, or a buffer with no start byte.
        /// </summary>
        public AdrCommandWrapper()
        {
            ResultCode = ResultCodes.StartOfMessageWasNotFound;
            FirstIndex = -1;
            LastIndex = -1;
        }

        public bool IsValid
        {
            get { return ResultCode == ResultCodes.Valid; }
        }

        public ResultCodes ResultCode { get; set; }
        public int FirstIndex { get; set; }
        public int LastIndex { get; set; }

        public string Command { get; set; }
        public int DataLength { get; set; }
        public int UnitCommId { get; set; }

        public byte[] Data { get; set; }

        public int Crc { get; set; }

        /// <summary>
        /// Equality compares the result code, both indices, the id, the length, the CRC and the
        /// command text, then the payload.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AdrCommandWrapper;
            if (other == null)
                return false;
            if (!(ResultCode.Equals(other.ResultCode))) return false;
            if (!(FirstIndex.Equals(other.FirstIndex))) return false;
            if (!(LastIndex.Equals(other.LastIndex))) return false;
            if (!(UnitCommId.Equals(other.UnitCommId))) return false;
            if (!(DataLength.Equals(other.DataLength))) return false;
            if (!(Crc.Equals(other.Crc))) return false;
            if (String.Compare(Command, other.Command) != 0) return false;
            // Payloads that differ in being null make the two wrappers unequal.
            if (Data == null && other.Data != null)
                return false;
            if (Data != null && other.Data == null)
                return false;
            if (Data != null)
            {
                if (other.Data == null) return false;
                if (!(Data.Equals((other.Data)))) return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes only fields that Equals also compares, so equal wrappers get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ResultCode.GetHashCode()^UnitCommId.GetHashCode();
        }
    }

    public static class AdrCommandWrapperDecoder
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof (AdrCommandWrapperDecoder));
        private const byte StartOfMessage = 0x23;
        private const int CrcOffset = 6;

        /// <summary>
        /// Returns -1 for a null buffer or when no start byte follows startingIndex. The search
        /// includes the byte at startingIndex itself.
        /// </summary>
        public static int FindStartOfMessageIndex(byte[] data, int startingIndex)
        {
            if (data == null)
                return -1;
            return Array.FindIndex(data, startingIndex, (a => a.Equals(StartOfMessage)));
        }

        public static AdrCommandWrapper Decode(byte[] data, int startingIndex)
        {
            var commandWrapper = new AdrCommandWrapper();
            // An empty buffer or a start index at or past the end returns the default wrapper
            // without scanning.
            if (!(data != null && data.Length != 0) || !(startingIndex < data.Length))
                return commandWrapper;
            var dataLength = data.Length;
            commandWrapper.FirstIndex = FindStartOfMessageIndex(data, startingIndex);
            if (commandWrapper.FirstIndex != -1)
            {
                // From here on, leaving before the CRC bytes are reached keeps Incomplete, so a
                // caller can wait for more bytes.
                commandWrapper.ResultCode = AdrCommandWrapper.ResultCodes.Incomplete;
                var offset = commandWrapper.FirstIndex + AdrProtocolConstants.CommandCharOffset;
                if (dataLength > offset)
                {
                    string adrCommand = System.Text.Encoding.ASCII.GetString(data, offset, 1);
                    // The command byte must be a letter or '?'. Any other byte ends decoding at
                    // once with InvalidCommandCharacter.
                    if (!char.IsLetter(adrCommand, 0) && data[offset] != (byte)'?')
                    {
                        commandWrapper.ResultCode = AdrCommandWrapper.ResultCodes.InvalidCommandCharacter;
                        return commandWrapper;
                    }
                    commandWrapper.Command = adrCommand;
                }
                offset = commandWrapper.FirstIndex + AdrProtocolConstants.MessageLengthOffset;
                if (dataLength > offset + 1)
                {
                    commandWrapper.DataLength = data.ToUInt16(offset);
                    // Lengths above 4096 are rejected before any payload copy, so a damaged length
                    // field cannot force a large allocation.
                    if (commandWrapper.DataLength > 4096)
                    {
                        commandWrapper.ResultCode = AdrCommandWrapper.ResultCodes.InvalidSize;
                        return commandWrapper;
                    }
                }
                offset = commandWrapper.FirstIndex + AdrProtocolConstants.MessageCommunicationIdOffset;
                if (dataLength > offset + 1)
                {
                    commandWrapper.UnitCommId = data.ToUInt16(offset);
                }
                offset = commandWrapper.FirstIndex + AdrProtocolConstants.MessageDataOffset;
                // The payload is copied only when all DataLength bytes are in the buffer. A zero
                // length leaves Data null.
                if (commandWrapper.DataLength > 0 && dataLength >= offset + commandWrapper.DataLength)
                {
                    commandWrapper.Data = new byte[commandWrapper.DataLength];
                    Array.Copy(data, offset, commandWrapper.Data, 0, commandWrapper.DataLength);
                }
                offset = commandWrapper.FirstIndex + AdrProtocolConstants.MessageDataOffset + commandWrapper.DataLength;
                // The CRC sits right after the payload. For example, with FirstIndex 10 and
                // DataLength 3, it is read at 10 + MessageDataOffset + 3 and the following byte,
                // and LastIndex becomes that second byte's index.
                if (dataLength > offset + 1)
                {
                    // The CRC is read low byte first.
                    commandWrapper.Crc = data[offset] + (data[offset + 1] << 8);
                    commandWrapper.LastIndex = offset + 1;
                    var crc = new AdrCrc();
                    // The slice passed in runs from the start byte through the last CRC byte.
                    // AdrCrc reads the payload length from within that slice.
                    commandWrapper.ResultCode = crc.ValidateMessageCRC(data.Skip(commandWrapper.FirstIndex)
                                                                           .Take(
                                                                               1 + commandWrapper.LastIndex -
                                                                               commandWrapper.FirstIndex)
                                                                           .ToArray())
                        ? AdrCommandWrapper.ResultCodes.Valid
                        : AdrCommandWrapper.ResultCodes.InvalidCrc;
                    if (commandWrapper.ResultCode == AdrCommandWrapper.ResultCodes.InvalidCrc && commandWrapper.Data != null)
                    {
                        _logger.DebugFormat("Invalid CRC - Expected : {0:X4} Actual : {1:X4}",
                                            crc.GetCrc(commandWrapper.Data, commandWrapper.DataLength),
                                            commandWrapper.Crc);
                        _logger.DebugFormat("Decoded values: Command = {0}, Length = {1}, CommId = {2}", commandWrapper.Command, commandWrapper.DataLength, commandWrapper.UnitCommId);
                        _logger.DebugFormat("Raw message data: {0}", data.Skip(commandWrapper.FirstIndex)
                            .Take(commandWrapper.DataLength + AdrProtocolConstants.MinimumMessageLength).ToHexString());
                    }
                }
                // A frame that passes the CRC check is still rejected if its id is zero.
                if (commandWrapper.ResultCode == AdrCommandWrapper.ResultCodes.Valid
                    && (commandWrapper.UnitCommId < 1 || commandWrapper.UnitCommId > UInt16.MaxValue))
                {
                    commandWrapper.ResultCode = AdrCommandWrapper.ResultCodes.InvalidUnitCommId;
                }
            }
            return commandWrapper;
        }
    }
}
