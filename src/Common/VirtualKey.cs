/*
 * Key codes sent to the device; several match ASCII control codes, such as Backspace 8, Enter 13,
 * Escape 27 and Delete 127.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public enum VirtualKey
    {
        Null = 0,
        Backspace = 0x08,
        Tab = 0x09,
        Enter = 0x0D,
        Up = 0x14,
        Down = 0x15,
        Left = 0x16,
        Right = 0x17,
        Timeout = 0x1A,
        Escape = 0x1B,
        Back = 0x20,
        Shift = 0x21,
        Function = 0x22,
        StartUi = 0x23,
        Delete = 0x7F
    }
}
