/*
 * Event data for a cursor type change. It keeps the ADR cursor type and also sets the generic
 * CursorType from a fixed lookup.
 */
using System.Collections.Generic;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    using Devices.DataCollection.Common;

    public class AdrUICursorTypeEventArgs : Common.CursorTypeEventArgs
    {
        /// <summary>
        /// Block and Underscore each set Enabled plus a style flag, while None maps to None.
        /// </summary>
        private static readonly Dictionary<UICursorType, LcdCursorType> AdrToGenericCursorLookup = new Dictionary<UICursorType, LcdCursorType>
        {
            { UICursorType.None,        LcdCursorType.None },
            { UICursorType.Block,       LcdCursorType.Enabled | LcdCursorType.Inverse },
            { UICursorType.Underscore,  LcdCursorType.Enabled | LcdCursorType.Underscore }
        };

        public AdrUICursorTypeEventArgs(long comID, UICursorType type)
        {
            ComId = comID;
            AdrCursorType = type;
            // A cursor type missing from the lookup falls back to LcdCursorType.None.
            CursorType = AdrToGenericCursorLookup.GetValueOrDefault(type, LcdCursorType.None);
        }

        public long ComId { get; private set; }
        public UICursorType AdrCursorType { get; private set; }
    }
}
