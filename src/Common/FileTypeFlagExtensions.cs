/*
 * Maps FileTypeFlag values to and from their file extensions and one-character codes, using a
 * fixed table; each lookup takes the first matching entry.
 */
using System;
using System.Linq;

namespace Tormera.Devices.DataCollection.Common
{
    public static class FileTypeFlagExtensions
    {
        public static string GetPreferredExtension(this FileTypeFlag fileType)
        {
            var info = SupportedFileTypes.FirstOrDefault(p => p.FileTypeFlag == fileType);
            // Any flag not in the table, including a combination of flags, gives an empty string.
            return info != null ? info.DefaultExtension : string.Empty;
        }

        public static bool RepresentsSingleFileType(this FileTypeFlag fileType)
        {
            // Counts the set bits and is true only for exactly one; e.g. value 6 (binary 110)
            // counts 2 and gives false, and 0 gives false.
            var setCount = 0;
            var number = (uint) fileType;
            while (number != 0)
            {
                if ((number & 0x1) == 0x1)
                {
                    setCount++;
                }
                number >>= 1;
            }
            return setCount == 1;
        }

        public static char GetFlagCharacterForUseInLongFileName(this FileTypeFlag fileType)
        {
            var info = SupportedFileTypes.FirstOrDefault(p => p.FileTypeFlag == fileType);
            // Unlisted or combined flags fall back to 'X'.
            return info != null ? info.FlagCharacter : 'X';
        }

        public static FileTypeFlag GetFileTypeFromExtension(this string extension)
        {
            // The comparison ignores case but needs the leading dot: ".PVR" matches PVR, while
            // "pvr" gives Other.
            var info = SupportedFileTypes.FirstOrDefault(p => string.Equals(p.DefaultExtension,extension,StringComparison.OrdinalIgnoreCase));
            return info != null ? info.FileTypeFlag :  FileTypeFlag.Other;
        }

        private static readonly FileTypeInformation[] SupportedFileTypes =
        {
            new FileTypeInformation(FileTypeFlag.PVR, ".pvr", '0'),
            new FileTypeInformation(FileTypeFlag.Bin, ".bin", '1'),
            new FileTypeInformation(FileTypeFlag.Event, ".evt", '2'),
            new FileTypeInformation(FileTypeFlag.Log, ".log", '3'),
            new FileTypeInformation(FileTypeFlag.Setup, ".stp", '4'),
        };
    }
}
