using System;
using Tormera.Devices.DataCollection.Common;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    /// <summary>
    /// One file of the ADR 6000's directory. The key is the file's url below "/data", and the name
    /// is its last part.
    /// </summary>
    public class Adr6000DirectoryEntryEventArgs : DirectoryEntryEventArgsBase
    {
        public Adr6000DirectoryEntryEventArgs(string url, long size, FileTypeFlag fileType, DateTime modified)
        {
            UniqueKey = url;
            FileName = url.Substring(url.LastIndexOf('/') + 1);
            FileSize = size;
            FileType = fileType;
            FileTimeStamp = modified;
            // A size of -1 marks the file the device is still recording.
            IsCurrent = size == -1;
        }

        /// <summary>
        /// Cleared by a BeforeFileDownloaded handler to refuse the file.
        /// </summary>
        public bool IsDownloadable { get; set; }
    }
}
