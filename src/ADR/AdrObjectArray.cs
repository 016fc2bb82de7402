/*
 * A composite ADR object that holds child objects by integer key. It encodes them as back-to-back
 * records of key byte, length and value, in ascending key order because the dictionary is sorted.
 * Decoding walks the same records and hands each value to the existing child with that key.
 * Records with unknown keys are skipped. A key outside 0 to 255 makes Convert.ToByte throw an
 * OverflowException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
	internal class AdrObjectArray : IAdrObject
	{
		readonly SortedDictionary<int, IAdrObject> _contents = new SortedDictionary<int, IAdrObject>();

		public byte[] GetEncodedValue()
		{
			var lengthHandler = new SetupObjectLengthHandler();
			var retVal = new List<byte>();
			foreach (KeyValuePair<int, IAdrObject> pair in _contents)
			{
				byte[] encodedValue = pair.Value.GetEncodedValue();
				retVal.Add(Convert.ToByte(pair.Key));
				retVal.AddRange(lengthHandler.Length(encodedValue.Length));
				retVal.AddRange(encodedValue);
			}
			return retVal.ToArray();
		}

		public byte[] GetEncodedId()
		{
			// Only a single-child array can identify itself, by that child's key. Any other count
			// gives an empty id.
			return _contents.Count == 1 ? new[] { Convert.ToByte(_contents.First().Key) } : new byte[0];
		}

		public string GetId()
		{
			return string.Empty;
		}

		public void DecodeValue(byte[] data)
		{
			var lengthHandler = new SetupObjectLengthHandler();
			int counter = 0;
			while (counter < data.Length)
			{
				int key = data[counter];
				int length = lengthHandler.ReadLength(data, counter + 1);
				int headerLength = 1 + lengthHandler.EncodedLength(length);
				// Skip and Take clamp at the end of the array, so a record whose length runs past
				// the data yields a shorter value instead of throwing.
				byte[] childValue = data.Skip(counter + headerLength).Take(length).ToArray();
				if (_contents.ContainsKey(key))
				{
					_contents[key].DecodeValue(childValue);	
				}
				counter += headerLength + length;
			}
		}

		public IAdrObject this[int i]
		{
			get{ return _contents[i]; }
			set { _contents[i] = value; }
		}
	}
}
