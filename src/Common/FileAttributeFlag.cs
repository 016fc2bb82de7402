/*
 * Combinable flags for selecting files by age: old, new or current.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    [Flags]
    public enum FileAttributeFlag
    {
        None = 0x0000,
        Old = 0x0001,
        New = 0x0002,
        Current = 0x0004
    }
}
