/*
 * Converts a DateTime to and from seven bytes: hour, minute, second, day, month, then the year as
 * a high byte and a low byte. Fractions of a second are dropped.
 */
using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    class AdrTimeObject : IAdrObject
    {
        private DateTime _time;

        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public byte[] GetEncodedValue()
        {
            var dateBytes = new byte[7];
            dateBytes[0] = Convert.ToByte(_time.Hour);
            dateBytes[1] = Convert.ToByte(_time.Minute);
            dateBytes[2] = Convert.ToByte(_time.Second);
            dateBytes[3] = Convert.ToByte(_time.Day);
            dateBytes[4] = Convert.ToByte(_time.Month);
            // Example: the year 2008 is 0x07D8, which gives 0x07 and then 0xD8.
            dateBytes[5] = (byte) ((_time.Year & 0xff00) >> 8);
            dateBytes[6] = (byte) (_time.Year & 0xff);

            return dateBytes;
        }

        public byte[] GetEncodedId()
        {
            return new byte[1];
        }

        public string GetId()
        {
            return String.Empty;
        }

        public void DecodeValue(byte[] data)
        {
            // Any other length is rejected before parsing.
            if (data.Length != 7)
            {
                throw new InvalidOperationException("Data length must be 7 bytes.");
            }

            //  January 1 2008 13:24:55
            // 13:24:55 1/1/2008

            try
            {
                var year = (data[5] << 8) + data[6];
                // Bytes that do not form a valid date, such as month 13, decode as
                // DateTime.MinValue instead of throwing.
                _time = new DateTime(year, data[4], data[3], data[0], data[1], data[2]);
            }
            catch (ArgumentOutOfRangeException)
            {
                _time = DateTime.MinValue;
            }
            catch (OverflowException)
            {
                _time = DateTime.MinValue;
            }
        }
    }
}
