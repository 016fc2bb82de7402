using System;
using System.Globalization;
using System.IO;

namespace Tormera.Devices.DataCollection.Common.Events
{
    /// <summary>
    /// A file downloaded from a recorder, its bytes in TheFile.
    /// </summary>
    public class FileDownloadEventArgs : EventArgs, IFileDownloadEventArgs
    {
        public FileDownloadEventArgs(string fileName, FileTypeFlag fileType, int medium, MemoryStream theFile)
        {
            FileName = fileName;
            FileType = fileType;
            MediaName = medium.ToString(CultureInfo.InvariantCulture);
            // The same key as the directory entry of the file.
            UniqueKey = $"{MediaName}_{FileType}_{FileName}";
            TheFile = theFile;
        }

        public string UniqueKey { get; private set; }
        public string FileName { get; private set; }
        public FileTypeFlag FileType { get; private set; }
        public MemoryStream TheFile { get; private set; }
        public long FileSize => TheFile.Length;
        public bool IsNew { get; set; }
        public bool IsCurrent { get; set; }
        public DateTime FileTimeStamp { get; set; }
        public string MediaName { get; private set; }
    }
}
