/*
 * Describes one scheduled clock change as 15 bytes. Byte 0 holds the active flag, bytes 1 to 7
 * hold At and bytes 8 to 14 hold ChangeTo, each in the seven-byte AdrTimeObject layout.
 */
using System;
using System.Linq;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public class AdrTimeChangeDetail : IAdrObject
    {
        private readonly AdrTimeObject _from = new AdrTimeObject();
        private readonly AdrTimeObject _to = new AdrTimeObject();
        public bool Active { get; set; }
        
        public DateTime At 
        {
            get { return _from.Time; }
            set { _from.Time = value; }
        }

        public DateTime ChangeTo
        {
            get { return _to.Time; }
            set { _to.Time = value; }
        }

        public byte[] GetEncodedValue()
        {
            var encoded = new byte[7 + 8];
            encoded[0] = Active ? (byte) 1 : (byte) 0;
            _from.GetEncodedValue().CopyTo(encoded, 0 + 1);
            // Offset 8 follows the flag byte and the seven bytes of _from.
            _to.GetEncodedValue().CopyTo(encoded, 0 + 8);

            return encoded;
        }

        public byte[] GetEncodedId()
        {
            return new byte[0];
        }

        public string GetId()
        {
            return String.Empty;
        }

        public void DecodeValue(byte[] data)
        {
            Active = data[0] != 0;
            _from.DecodeValue(data.Skip(1).Take(7).ToArray());
            _to.DecodeValue(data.Skip(8).Take(7).ToArray());

            // A time that failed to decode comes back as DateTime.MinValue, so such an entry is
            // reported inactive whatever its flag byte says.
            if (_from.Time == DateTime.MinValue ||
                _to.Time == DateTime.MinValue)
            {
                Active = false;
            }
        }
    }
}
