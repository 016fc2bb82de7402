/*
 * A property bag of directory-entry data for imports. UniqueKey, FileSize and MediaName can only
 * be set inside this class, while callers may set the rest.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    public class ImportDirectoryEntryEventArgs : IDirectoryEntryEventArgs
    {
        public string UniqueKey { get; private set; }
        public string FileName { get; set; }
        public FileTypeFlag FileType { get; set; }
        public bool IsDownloadable { get; set; }
        public long FileSize { get; private set; }
        public bool IsNew { get; set; }
        public bool IsCurrent { get; set; }

        public DateTime FileTimeStamp { get; set; }

        public string MediaName { get; private set; }
    }
    
}
