/*
 * Carries one downloaded file to OnFileDownloaded handlers: its key, name, type and contents as a
 * MemoryStream. The constructor fixes key, name, type and stream, while IsDownloadable, IsNew and
 * IsCurrent can be set afterwards. FileSize, FileTimeStamp and MediaName have private setters that
 * this class never assigns, so they keep default values.
 */
using System;
using System.IO;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    public class Adr6000FileDownloadEventArgs : EventArgs, IFileDownloadEventArgs
    {
        private readonly FileTypeFlag _fileType;
        private readonly string _fileName;
        private readonly string _uniqueKey;
        /// <summary>
        /// The stream passed in is held and returned as is by TheFile; this class does not dispose
        /// it.
        /// </summary>
        private readonly MemoryStream _theFile;

        public Adr6000FileDownloadEventArgs(string key, string name, FileTypeFlag typeFlag, MemoryStream fileStream)
        {
            _uniqueKey = key;
            _fileName = name;
            _fileType = typeFlag;
            _theFile = fileStream;
        }

        public MemoryStream TheFile
        {
            get { return _theFile; }
        }

        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public FileTypeFlag FileType
        {
            get { return _fileType; }
        }

        public bool IsDownloadable {get; set; }

        public long FileSize {get; private set;}

        public bool IsNew {get; set;}

        public bool IsCurrent {get; set;}

        public DateTime FileTimeStamp {get; private set;}
        
        public string MediaName {get; private set;}
    }
}
