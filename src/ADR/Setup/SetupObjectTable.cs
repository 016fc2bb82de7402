using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// Numbered setup objects of one kind, such as the details of each array (numbered from 1); an
    /// entry is created on first use.
    /// </summary>
    public class SetupObjectTable<TBlock> : SetupObjectCollection<int>, IEnumerable<KeyValuePair<int, TBlock>>
        where TBlock : IAdrObjectBlock, new()
    {
        public new TBlock this[int number] => (TBlock) base[number];

        protected override IAdrObjectBlock CreateObject(int key)
        {
            return new TBlock();
        }

        public IEnumerator<KeyValuePair<int, TBlock>> GetEnumerator()
        {
            return Objects.Select(p => new KeyValuePair<int, TBlock>(p.Key, (TBlock) p.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
