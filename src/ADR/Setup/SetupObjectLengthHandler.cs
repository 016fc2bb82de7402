using System;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// Encodes the length field of a setup object. A length below 0x80 takes one byte; a longer
    /// one takes two, 0x80 | (length >> 8) then length &amp; 0xFF, so the largest is 0x7FFF.
    /// </summary>
    public class SetupObjectLengthHandler
    {
        private const int OneByteLimit = 0x80;
        private const int MaximumLength = 0x7FFF;

        public byte[] Length(int length)
        {
            if (length < 0 || length > MaximumLength)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "A setup object length must be from 0 to 32767.");
            }

            return length < OneByteLimit
                ? new[] { (byte) length }
                : new[] { (byte) (OneByteLimit | (length >> 8)), (byte) (length & 0xFF) };
        }

        /// <summary>
        /// Reads the length field that starts at offset.
        /// </summary>
        public int ReadLength(byte[] data, int offset)
        {
            int first = data[offset];
            return (first & OneByteLimit) == 0 ? first : ((first & 0x7F) << 8) | data[offset + 1];
        }

        /// <summary>
        /// The number of bytes the length field takes for a value of this length.
        /// </summary>
        public int EncodedLength(int length)
        {
            return length < OneByteLimit ? 1 : 2;
        }
    }
}
