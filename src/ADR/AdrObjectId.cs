/*
 * Wraps an inner ADR object with an enum id, written as a single byte, so that objects nest into
 * id paths. Encoding produces the id byte, the length of the inner encoding, and then that
 * encoding. Decoding checks the id byte, skips the header and passes the rest to the inner object.
 * GetEncodedId chains the id bytes down the nesting, and GetId joins the enum names with dots.
 */
using System;
using System.Globalization;
using System.Text;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
	public class AdrObjectId<TEnum> : IAdrObjectContainer
	{
		public TEnum Id { get; internal set; }
		public IAdrObject Inner { get; internal set; }

		public AdrObjectId(TEnum id, IAdrObject inner)
		{
			Id = id;
			Inner = inner;
		}

		public byte[] GetEncodedValue()
		{
			byte[] contentBytes = Inner.GetEncodedValue();
			byte[] lengthBytes = new SetupObjectLengthHandler().Length(contentBytes.Length);
			var retVal = new byte[contentBytes.Length + lengthBytes.Length + 1];
			retVal[0] = Convert.ToByte(Id);
			lengthBytes.CopyTo(retVal, 1);
			contentBytes.CopyTo(retVal, 1 + lengthBytes.Length);
			return retVal;
		}

		public byte[] GetEncodedId()
		{
			byte[] childId = Inner.GetEncodedId();
			var retVal = new byte[childId.Length + 1];
			retVal[0] = Convert.ToByte(Id);
			childId.CopyTo(retVal, 1);
			return retVal;
		}

		public string GetId()
		{
			var sb = new StringBuilder(Inner == null ? string.Empty : Inner.GetId());
			if (sb.Length > 0)
			{
				sb.Insert(0, ".");
			}
			// Worked example: if Inner.GetId returns "Version", the result is
			// "FirmwareVersion.Version". If Inner is null or returns an empty id, the result is
			// just the enum name.
			sb.Insert(0, Id.ToString());
			return sb.ToString();
		}

		public void DecodeValue(byte[] data)
		{
			if (data[0] != Convert.ToByte(Id))
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentUICulture, "The returned object Id {0} does not match the expected id {1}.", data[0], Id));
			}
			var lengthHandler = new SetupObjectLengthHandler();
			int length = lengthHandler.ReadLength(data, 1);
			int encodingLength = 1 + lengthHandler.EncodedLength(length);
			// The value length comes from the total data size, not from the length that was read.
			// Trailing bytes are passed on to the inner object, and a header with nothing after it
			// leaves the inner object unchanged.
			int valueLength = data.Length - encodingLength;
			if (valueLength > 0)
			{
				var innerData = new byte[valueLength];
				Array.Copy(data, encodingLength, innerData, 0, valueLength);
				Inner.DecodeValue(innerData);
			}
		}

		public TEnum1 IdAs<TEnum1>()
		{
			// The conversion only succeeds when the requested enum type is the wrapped type
			// itself. It then rebuilds the value from its numeric form.
			if (!Equals(typeof(TEnum), typeof(TEnum1))) throw new InvalidCastException("The enumeration type does not match the requested type.");
			return (TEnum1) Enum.Parse(typeof (TEnum1), Convert.ToInt16(Id).ToString(CultureInfo.InvariantCulture));
		}
	}
}
