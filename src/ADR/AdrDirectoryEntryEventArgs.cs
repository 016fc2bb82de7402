using System;
using System.Globalization;
using System.IO;
using System.Linq;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Resource = Tormera.Devices.DataCollection.Common.Resource;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Decodes one fixed-size binary directory entry received from an ADR device.
    /// </summary>
    public class AdrDirectoryEntryEventArgs : DirectoryEntryEventArgsBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrDirectoryEntryEventArgs));

        /// <summary>
        /// The entry is 75 bytes; the offsets below are byte positions inside it, and MediumOffset
        /// 74 is the last byte.
        /// </summary>
        internal const int DirectoryStructSize = 75;
        private const int FiletypeOffset = 34;
        private const int FirstBlockOffset = 36;
        private const int FileSizeOffset = 38;
        private const int DateOffset = 42;
        private const int TimeOffset = 44;
        private const int AttribOffset = 46;
        private const int DirBlockOffset = 50;
        private const int DirEntryOffset = 52;
        private const int NextBlockOffset = 54;
        private const int PrevBlockOffset = 56;
        private const int BlockOffsetOffset = 58;
        private const int CurFileEntryOffOffset = 62;
        private const int EntriesInBlockOffset = 66;
        private const int AttribSetSearchOffset = 68;
        private const int AttribClearSearchOffset = 70;
        private const int FileTypeSearchOffset = 72;
        private const int MediumOffset = 74;

        private long _mFirstBlock; /* Block number of first data block */
        private FileAttribute _mFileAttributes;
        private long _mWDirBlk; /* Dir block which owns dir entry */
        private long _mWDirEntry; /* Index of this entry in block */
        private long _mWNext; /* Next free dir entry */
        private long _mWPrev; /* Previous dir entry */
        private long _mBlockOffset; /* Offset from start of block */
        private long _mCurrentFileEntryOffset; /* Offset from beginning of list file */
        private long _mEntriesInBlock; /* Num entries in dir block */
        private FileAttribute _mWAttrSetSearch; /* File attributes to match */
        private FileAttribute _mWAttrClearedSearch; /* Attributes to not match */
        private FileTypeFlag _mWFileTypeSearch; /* File type to match */
        private int _mIntMedium; /* Memory medium this entry is on */

        public AdrDirectoryEntryEventArgs()
        {
        }

        public AdrDirectoryEntryEventArgs(long comId, byte[] messageData)
        {
            // Null data passes this check, because null < 75 is false, and fails later inside the
            // try, where it is reported as an invalid entry.
            if (messageData?.Length < DirectoryStructSize)
            {
                throw new ArgumentOutOfRangeException(nameof(messageData), "MessageData not long enough for ADR directory entry");
            }

            try
            {
                InitializeData(messageData);
            }
            catch (Exception ex)
            {
                // Any parse failure is logged with the raw bytes in hex and rethrown as
                // InvalidDirectoryEntryException.
                var hex = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(messageData).ToString();
                _logger.DebugFormat("Directory data returned does not represent a valid directory entry. (Data : {0})", hex);
                throw new InvalidDirectoryEntryException("Directory entry was invalid.", ex);
            }
        }

        private void InitializeData(byte[] data)
        {
            /* Their file name */
            FileName = System.Text.Encoding.ASCII.GetString(data, 0, FiletypeOffset);
            // The name field is 34 bytes, padded with NULs. It is cut at the first NUL; a NUL at
            // index 0 leaves the full 34-character string to fail VerifyFileName.
            var index = FileName.IndexOf("\0", 0, StringComparison.InvariantCulture);
            if (index > 0 && index < FiletypeOffset)
            {
                FileName = FileName.Substring(0, index);
            }

            // This runs before any other field is read, so a garbled name rejects the whole entry.
            VerifyFileName();

            /* Get the file type */
            FileType = (FileTypeFlag)data.ToInt16(FiletypeOffset, 2);

            /* Start Block */
            _mFirstBlock = data.ToInt16(FirstBlockOffset, 2);

            /*File Size */
            FileSize = data.ToInt32(FileSizeOffset, 4);

            /* Date and Last update */
            var lastDate = data.ToInt16(DateOffset, 2);
            var lastTime = data.ToInt16(TimeOffset, 2);

            // DOS-style packing: seconds bits 0-4, minutes bits 5-10, hours bits 11-15. For
            // example, 0x6B47 gives 13:26:07. The seconds are stored as-is, not doubled.
            var seconds = lastTime & 31;
            var min = (lastTime & 2016) >> 5;
            var hour = (lastTime & 63488) >> 11;
            var day = lastDate & 31;
            var month = (lastDate & 480) >> 5;
            // Date: day bits 0-4, month bits 5-8, year bits 9-15 counted from 1993. For example,
            // 0x3E8F gives 1993+31 = 2024, month 4, day 15.
            var year = ((lastDate & 65024) >> 9) + 1993;

            // A zero month or day, or any other impossible value, throws here. The constructor
            // reports that as an invalid entry.
            FileTimeStamp = new DateTime(year, month, day, hour, min, seconds);

            // File Attributes
            SetFileAttributes(data);

            // What is file status
            IsNew = CheckIsNew(_mFileAttributes);

            // File Size
            // 0xFFFFFFFF is: "current data file"
            IsCurrent = FileSize == -1;

            /* Directory Block of owner */
            _mWDirBlk = data.ToUInt16(DirBlockOffset, 2);

            /* Index of this entry in the directory block */
            _mWDirEntry = data.ToUInt16(DirEntryOffset, 2);

            /* Index of next free entry in the directory block */
            _mWNext = data.ToUInt16(NextBlockOffset, 2);

            /* Index of previous free entry in the directory block */
            _mWPrev = data.ToUInt16(PrevBlockOffset, 2);

            /* Offset from start of block on medium */
            _mBlockOffset = data.ToUInt32(BlockOffsetOffset, 4);

            /* Offset from the start of the current LIST_FILE to this entry */
            _mCurrentFileEntryOffset = data.ToUInt32(CurFileEntryOffOffset, 4);

            /* Number of entries in the directory block */
            _mEntriesInBlock = data.ToUInt16(EntriesInBlockOffset, 2);

            /* Attributes that must be set to match LIST_FILE */
            _mWAttrSetSearch = (FileAttribute)data.ToUInt16(AttribSetSearchOffset, 2);

            /* Attributes that must be cleared to match LIST_FILE */
            _mWAttrClearedSearch = (FileAttribute)data.ToUInt16(AttribClearSearchOffset, 2);

            /* File type to match LIST_FILE file type */
            _mWFileTypeSearch = (FileTypeFlag)data.ToUInt16(FileTypeSearchOffset, 2);

            /* Non-volatile memory medium of directory and file (BBRAM, FLASH, etc) */
            _mIntMedium = data[MediumOffset];
            // MediaName is the medium index as a decimal string, not a medium name.
            MediaName = MediumIndex.ToString(CultureInfo.InvariantCulture);

            // The key combines medium, type and name, so files of the same name on different media
            // or of different types stay distinct.
            UniqueKey = $"{MediaName}_{FileType}_{FileName}";
        }

        /// <summary>
        /// Each attribute has its own byte at offsets 46, 47 and 48, rather than a bit within one
        /// flag word.
        /// </summary>
        private void SetFileAttributes(byte[] data)
        {
            _mFileAttributes = FileAttribute.None;
            if (ValueRepresentsAttributeSet(data[AttribOffset]))
            {
                _mFileAttributes |= FileAttribute.Deletable;
            }

            if (ValueRepresentsAttributeSet(data[47]))
            {
                _mFileAttributes |= FileAttribute.New;
            }

            if (ValueRepresentsAttributeSet(data[48]))
            {
                _mFileAttributes |= FileAttribute.Tagged;
            }
        }

        private static bool ValueRepresentsAttributeSet(byte b)
        {
            // Only these four byte values count as set; any other value, 0 included, means clear.
            return b == 0xFF || b == 0xFC || b == 0xF0 || b == 0xC0;
        }

        private void VerifyFileName()
        {
            // A name fails only if some character is none of letter, digit, symbol, punctuation or
            // whitespace, for example a control character.
            if (FileName.Where(c => !char.IsLetterOrDigit(c))
                .Where(c => !char.IsSymbol(c))
                .Where(c => !char.IsPunctuation(c))
                .Any(c => !char.IsWhiteSpace(c)))
            {
                throw new InvalidDataException("Filename contains invalid characters.");
            }
        }

        public bool CheckIsNew(FileAttribute fileAttributes)
        {
            if ((fileAttributes & FileAttribute.New) != 0)
            {
                return true;
            }

            return false;
        }

        public FileAttribute FileAttributes => _mFileAttributes;

        /* Indexed Memory medium of directory*/
        public int MediumIndex
        {
            get => _mIntMedium;
            set => _mIntMedium = value;
        }

        /* First block of file */
        public long FirstDataBlock => _mFirstBlock;

        /* Dir Block which owns dir entry */
        public long DirectoryBlockOwnerNumber => _mWDirBlk;

        /* Index of this entry in block */
        public long EntryNumber => _mWDirEntry;

        /* Next free entry in block */
        public long NextEntry => _mWNext;

        /*Previous entry in block */
        public long PreviousEntry => _mWPrev;

        /* Offset from start of block */
        public long OffsetInBlock => _mBlockOffset;

        /* Offset from start of list file of this entry */
        public long CurrentFileEntryOffset => _mCurrentFileEntryOffset;

        /* Number of entries in directory block*/
        public long NumberOfEntriesInBlock => _mEntriesInBlock;

        /* Attribute bits which were searched with*/
        public FileAttribute SearchAttributesSet => _mWAttrSetSearch;

        /* Attribute bits which were searched with*/
        public FileAttribute SearchAttributesCleared => _mWAttrClearedSearch;

        /* File types LIST_FILE was generated with*/
        public FileTypeFlag SearchFileTypes => _mWFileTypeSearch;
    }
}
