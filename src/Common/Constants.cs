/*
 * Shared protocol sizes: the longest filename, the size of a directory entry, the base frame size
 * and the largest file block.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public static class Constants
    {
        public const int MAX_FILENAME_LEN = 34;
        public const int DIRECTORY_ENTRY_SIZE = 75;
        /// <summary>
        /// Equal to AdrProtocolConstants.MinimumMessageLength, which is also eight.
        /// </summary>
        public const int BASE_FRAME_SIZE = 8;
        public const int MAX_FILE_BLOCK_SIZE = 512;
    }
}
