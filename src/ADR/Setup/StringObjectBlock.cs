using System.IO;
using System.Text;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// A setup object holding text, one byte per character (Latin-1, so any bytes read come back
    /// unchanged).
    /// </summary>
    public class StringObjectBlock : SetupObjectBlock
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private string _value = string.Empty;

        public string Value
        {
            get => _value;
            set => SetValue(ref _value, value ?? string.Empty, null);
        }

        public override void Read(byte[] data, int length)
        {
            Value = Latin1.GetString(data, 0, length);
        }

        public override void Write(Stream stream)
        {
            var bytes = Latin1.GetBytes(_value);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
