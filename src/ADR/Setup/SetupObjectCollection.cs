using System;
using System.Collections.Generic;
using System.IO;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// Setup objects keyed by their one-byte id. A key's object is created on first use, so every
    /// key has a usable object. The encoded form is each object in ascending key order as id,
    /// length, value; a change in an object is raised again with the key's name in front.
    /// </summary>
    public class SetupObjectCollection<TKey> : SetupObjectBlock
    {
        private readonly SortedDictionary<TKey, IAdrObjectBlock> _objects = new SortedDictionary<TKey, IAdrObjectBlock>();

        public IAdrObjectBlock this[TKey key]
        {
            get
            {
                if (!_objects.TryGetValue(key, out var block))
                {
                    block = CreateObject(key);
                    _objects[key] = block;
                    if (block is IRaisesChanged raisesChanged)
                    {
                        var name = NameOf(key);
                        raisesChanged.Changed += (sender, e) => RaiseChanged(e.PrependName(name));
                    }
                }

                return block;
            }
        }

        public void CreateIfNotPresent(TKey key)
        {
            _ = this[key];
        }

        /// <summary>
        /// The objects present, in ascending key order.
        /// </summary>
        protected IEnumerable<KeyValuePair<TKey, IAdrObjectBlock>> Objects => _objects;

        /// <summary>
        /// The object for a key used for the first time; bytes only, unless overridden.
        /// </summary>
        protected virtual IAdrObjectBlock CreateObject(TKey key)
        {
            return new RawObjectBlock();
        }

        /// <summary>
        /// The name a key's changes are raised under.
        /// </summary>
        protected virtual string NameOf(TKey key)
        {
            return key.ToString();
        }

        /// <summary>
        /// False for keys whose values are not kept when read.
        /// </summary>
        protected virtual bool Keeps(TKey key)
        {
            return true;
        }

        /// <summary>
        /// Reads id, length, value entries into the objects of their keys; the objects of keys not
        /// in the data stay as they are.
        /// </summary>
        public override void Read(byte[] data, int length)
        {
            var lengthHandler = new SetupObjectLengthHandler();
            var offset = 0;
            while (offset < length)
            {
                var key = ToKey(data[offset]);
                var valueLength = lengthHandler.ReadLength(data, offset + 1);
                offset += 1 + lengthHandler.EncodedLength(valueLength);
                if (Keeps(key))
                {
                    var value = new byte[valueLength];
                    Array.Copy(data, offset, value, 0, valueLength);
                    this[key].Read(value, valueLength);
                }
                offset += valueLength;
            }
        }

        public override void Write(Stream stream)
        {
            var lengthHandler = new SetupObjectLengthHandler();
            foreach (var pair in _objects)
            {
                var value = GetBytes(pair.Value);
                stream.WriteByte(Convert.ToByte(pair.Key));
                var lengthBytes = lengthHandler.Length(value.Length);
                stream.Write(lengthBytes, 0, lengthBytes.Length);
                stream.Write(value, 0, value.Length);
            }
        }

        private static TKey ToKey(byte id)
        {
            return typeof(TKey).IsEnum
                ? (TKey) Enum.ToObject(typeof(TKey), id)
                : (TKey) Convert.ChangeType(id, typeof(TKey));
        }
    }
}
