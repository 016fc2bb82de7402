/*
 * Computes and checks a 16-bit checksum over message payloads. GetCrc folds each byte into the
 * running value as two 4-bit halves. AddCRCToMessage writes the checksum of the payload into the
 * last two bytes of a message, and ValidateMessageCRC accepts a message whose payload plus
 * trailing checksum reduces to zero.
 */
using System.Linq;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    internal class AdrCrc
    {
        /// <summary>
        /// Computes the CRC of a byte array
        /// </summary>
        /// <param name="data">Byte Array For CRC</param>
        /// <param name="length">Number of bytes to include</param>
        public ushort GetCrc(byte[] data, long length)
        {
            ushort crc = 0;
            // A length larger than the array is clamped; for example, 10 on a 4-byte array
            // processes 4 bytes. Empty input returns 0.
            if (length > data.GetUpperBound(0) + 1)
            {
                length = data.GetLength(0);
            }

            long i = 0;
            while (i < length)
            {
                // The low half of each byte is folded first, then the high half at 451, with each
                // step shifting the running value right by four bits.
                ushort temp1 = (ushort) ((crc ^ data[i]) & 0x0F);
                temp1 = (ushort) (temp1*4225);
                crc = (ushort) ((crc/16) ^ temp1);
                temp1 = (ushort) ((crc ^ (data[i]/16)) & 0x0F);
                temp1 = (ushort) (temp1*4225);
                crc = (ushort) ((crc/16) ^ temp1);
                i++;
            }
            return crc;
        }


        public void AddCRCToMessage(byte[] data)
        {
            // The payload length is read from bytes 2 and 3, low byte first.
            var length = data[2] + (data[3] << 8); // payload length

            var dataBytes = data.Skip(AdrProtocolConstants.MessageDataOffset).Take(length).ToArray();
            ushort crc = GetCrc(dataBytes, (length));
            // The checksum goes into the array's last two bytes, so the caller must size the array
            // to end right after the payload.
            crc.CopyToByteArray(data, (data.Length - 2));
        }

        public bool ValidateMessageCRC(byte[] data)
        {
            var length = data[2] + (data[3] << 8); // payload length (without the 2-byte crc)

            // The two checksum bytes are included, so a matching message leaves a zero result.
            length += 2;

            var dataBytes = data.Skip(AdrProtocolConstants.MessageDataOffset).Take(length).ToArray();

            ushort crc = GetCrc(dataBytes, (dataBytes.GetLength(0)));

            return (crc == 0);
        }
    }
}
