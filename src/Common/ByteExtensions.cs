/*
 * Accepts the ASCII digits and uppercase A–F only; lowercase hex letters return false.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public static class ByteExtensions
    {
        public static bool IsHexCharacter(this byte b)
        {
            return b >= (byte) '0' && b <= (byte) '9' || b >= (byte) 'A' && b <= (byte) 'F';
        }
    }
}
