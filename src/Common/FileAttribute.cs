/*
 * Flag set of file attributes; AllAttributes sets all sixteen low bits, which covers every defined
 * flag.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    [Flags]
    public enum FileAttribute
    {
        None = 0x0000,
        Deletable = 0x0001,
        New = 0x0002,
        Tagged = 0x0004,
        AllAttributes = 0xFFFF,
    };
}
