/*
 * Cursor position event data. X and Y have protected setters, so only derived types assign them,
 * such as the ADR type, which also records the ComId.
 */
using System;

namespace Tormera.Devices.DataCollection.ADR
{
    public class CursorPositionEventArgs : EventArgs
    {
        public int X { get; protected set; }
        public int Y { get; protected set; }
    }

    public class AdrUICursorPositionEventArgs : CursorPositionEventArgs
    {
        public AdrUICursorPositionEventArgs(long comID, int x, int y)
        {
            ComId = comID;
            X = x;
            Y = y;
        }

        public long ComId { get; private set; }
    }
}
