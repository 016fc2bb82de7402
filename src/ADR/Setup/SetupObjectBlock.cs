using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// A setup object value that raises Changed, naming the property, when one of its values
    /// changes.
    /// </summary>
    public abstract class SetupObjectBlock : IAdrObjectBlock, IRaisesChanged
    {
        public event EventHandler<SettingChangeEventArgs> Changed;

        public abstract void Read(byte[] data, int length);

        public abstract void Write(Stream stream);

        /// <summary>
        /// The bytes Write gives.
        /// </summary>
        public static byte[] GetBytes(IAdrObjectBlock block)
        {
            var stream = new MemoryStream();
            block.Write(stream);
            return stream.ToArray();
        }

        protected void RaiseChanged(SettingChangeEventArgs e)
        {
            Changed.Raise(this, e);
        }

        /// <summary>
        /// Sets the field and raises Changed only when the value differs.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            RaiseChanged(new SettingChangeEventArgs(name));
        }
    }
}
