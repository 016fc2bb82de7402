using System.Collections.Generic;
using System.Linq;

namespace Tormera.Common
{
    /// <summary>
    /// Little-endian reading and writing of protocol values, least significant byte first.
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Reads length bytes from offset as an unsigned little-endian number.
        /// </summary>
        private static ulong ReadLittleEndian(byte[] data, int offset, int length)
        {
            ulong value = 0;
            for (var i = length - 1; i >= 0; i--)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        public static ushort ToUInt16(this byte[] data, int offset, int length = 2)
        {
            return (ushort) ReadLittleEndian(data, offset, length);
        }

        public static uint ToUInt32(this byte[] data, int offset, int length = 4)
        {
            return (uint) ReadLittleEndian(data, offset, length);
        }

        /// <summary>
        /// Two bytes of 0xFF read as -1; a single byte is never negative.
        /// </summary>
        public static short ToInt16(this byte[] data, int offset, int length = 2)
        {
            return unchecked((short) ReadLittleEndian(data, offset, length));
        }

        /// <summary>
        /// Four bytes of 0xFF read as -1; fewer bytes are never negative.
        /// </summary>
        public static int ToInt32(this byte[] data, int offset, int length = 4)
        {
            return unchecked((int) ReadLittleEndian(data, offset, length));
        }

        public static void CopyToByteArray(this ushort value, byte[] destination, int offset)
        {
            destination[offset] = (byte) (value & 0xFF);
            destination[offset + 1] = (byte) (value >> 8);
        }

        public static void CopyToByteArray(this uint value, byte[] destination, int offset)
        {
            for (var i = 0; i < 4; i++)
            {
                destination[offset + i] = (byte) (value >> (8 * i));
            }
        }

        /// <summary>
        /// For example { 0x23, 0x0A } gives "23 0A".
        /// </summary>
        public static string ToHexString(this IEnumerable<byte> data)
        {
            return data == null ? string.Empty : string.Join(" ", data.Select(b => b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
