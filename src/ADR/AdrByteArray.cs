namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Arbitrary byte array when more structured data are inappropriate.
    /// </summary>
    public class AdrByteArray : IAdrObject
    {
        public byte[] GetEncodedValue() { return _data; }
        public byte[] GetEncodedId() { return new byte[1]; }
        public string GetId() { return string.Empty; }

        public void DecodeValue(byte[] data) { _data = data ?? new byte[0]; }

        public byte[] Data { get => _data; set => _data = value; }
        private byte[] _data = new byte[0];
    }
}
