using System.IO;
using System.Linq;
using Tormera.Common;
using Tormera.Data.Binary;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// One heading of a binned study: its type and the bin limits. Encoded as the type byte, then
    /// each limit as 2 bytes little-endian.
    /// </summary>
    public class HeadingSettings : SetupObjectBlock
    {
        private byte _headingType;
        private WORDField[] _limits = new WORDField[0];

        public byte HeadingType
        {
            get => _headingType;
            set => SetValue(ref _headingType, value);
        }

        public WORDField[] Limits
        {
            get => _limits;
            set => SetValue(ref _limits, value ?? new WORDField[0]);
        }

        public override void Read(byte[] data, int length)
        {
            HeadingType = data[0];
            Limits = Enumerable.Range(0, (length - 1) / 2).Select(i => new WORDField { Value = data.ToUInt16(1 + 2 * i) }).ToArray();
        }

        public override void Write(Stream stream)
        {
            stream.WriteByte(_headingType);
            var word = new byte[2];
            foreach (var limit in _limits)
            {
                limit.Value.CopyToByteArray(word, 0);
                stream.Write(word, 0, word.Length);
            }
        }
    }
}
