/*
 * Holds setup objects numbered by slot and encodes them as one value, in ascending slot order.
 * Each entry is written as its index byte, a length from SetupObjectLengthHandler and then its own
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    class AdrTimeChangeArray : IAdrObject
    {
        private readonly SortedDictionary<int, IAdrObject> _contents = new SortedDictionary<int, IAdrObject>();

        public byte[] GetEncodedValue()
        {
             var lenHelper = new SetupObjectLengthHandler();
                var data = new List<byte>();

                foreach ( var entry in _contents )
                {
                    var bytes = entry.Value.GetEncodedValue();

                    // Convert.ToByte throws OverflowException for an index outside 0 to 255.
                    data.Add( Convert.ToByte( entry.Key) );
                    data.AddRange(lenHelper.Length(bytes.Length));
                    data.AddRange(bytes);
                }

                return data.ToArray();
        }
     
        public byte[] GetEncodedId()
        {
            // With one entry, the id is that slot's index; for example, slot 2 gives the single
            // byte 2. Any other count gives an empty id.
            if ( _contents.Count == 1 )
            {
                return new [] { Convert.ToByte( _contents.First().Key) };
            }

            return new byte[0];
        }

        public string GetId()
        {
            return String.Empty;
        }

        public void DecodeValue(byte[] data)
        {
            var lenHelper = new SetupObjectLengthHandler();

            for ( int i = 0; i < data.Length; /* incremented inline */)
            {
                // The whole reply goes to the single entry, and the loop ends after one pass. With
                // zero or several entries, nothing is decoded.
                if ( _contents.Count  == 1)
                {
                    var firstValue = _contents.First().Value;
                    firstValue.DecodeValue(data);
                    i += data.Length;
                }
                else
                {
                    break;
                }
            }
        }

        public IAdrObject this[int i]
        {
            get { return _contents[i]; }
            set { _contents[i] = value; }
        }
    }
}
