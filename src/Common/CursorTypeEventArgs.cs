/*
 * Event data holding an LCD cursor type that only derived classes can set.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    public class CursorTypeEventArgs : EventArgs
    {
        public LcdCursorType CursorType { get; protected set; }

    }
}
