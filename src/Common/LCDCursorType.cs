/*
 * Flag set of LCD cursor traits; Enabled, Bold, Underscore, Blinking and Inverse can be combined
 * freely.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    [Flags]
    public enum LcdCursorType
    {
        None = 0x0,
        Enabled = 0x1,
        Bold = 0x2,
        Underscore = 0x4,
        Blinking = 0x8,
        Inverse = 0x10
    }
}
