/*
 * Flag set of file types; Other covers every bit above Setup, and AllFiles equals Other combined
 * with the five named types (0xFFE0 | 0x1F).
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    [Flags]
    public enum FileTypeFlag
    {
        None = 0x0000,
        PVR = 0x0001,
        Bin = 0x0002,
        Event = 0x0004,
        Log = 0x0008,
        Setup = 0x0010,
        Other = 0xFFE0,
        AllFiles = 0xFFFF
    }
}
