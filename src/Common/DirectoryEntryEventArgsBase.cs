using System;

namespace Tormera.Devices.DataCollection.Common
{
    /// <summary>
    /// One file of a device's directory, as each kind of device reports it.
    /// </summary>
    public abstract class DirectoryEntryEventArgsBase : EventArgs, IDirectoryEntryEventArgs
    {
        /// <summary>
        /// Tells files apart across media and types; the device's own download key.
        /// </summary>
        public string UniqueKey { get; protected set; }
        public string FileName { get; protected set; }
        public FileTypeFlag FileType { get; protected set; }

        /// <summary>
        /// In bytes; -1 for a file the device is still recording.
        /// </summary>
        public long FileSize { get; protected set; }
        public bool IsNew { get; set; }
        public bool IsCurrent { get; set; }
        public DateTime FileTimeStamp { get; protected set; }
        public string MediaName { get; protected set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1}, {2} bytes, {3:s})", FileName, FileType, FileSize, FileTimeStamp);
        }
    }
}
