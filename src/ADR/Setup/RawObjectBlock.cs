using System;
using System.IO;
using System.Linq;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// A setup object kept as the bytes the recorder gave, for objects with no finer model.
    /// </summary>
    public class RawObjectBlock : SetupObjectBlock
    {
        private byte[] _data = new byte[0];

        public byte[] Data
        {
            get => _data;
            set
            {
                var data = value ?? new byte[0];
                if (_data.SequenceEqual(data)) return;
                _data = data;
                RaiseChanged(new SettingChangeEventArgs(null));
            }
        }

        public override void Read(byte[] data, int length)
        {
            var copy = new byte[length];
            Array.Copy(data, copy, length);
            Data = copy;
        }

        public override void Write(Stream stream)
        {
            stream.Write(_data, 0, _data.Length);
        }
    }
}
