/*
 * Combinable flag set of modifier keys sent with a key press; None means no modifier.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    [Flags]
    public enum ShiftState
    {
        None     = 0,
        Shift    = 0x01,
        Function = 0x02,
        UpArrow  = 0x04,
        DownArrow= 0x08
    }
}
