// Stand-in for an ADR traffic recorder: its files - directory listing, current files, download,
// close, delete, attributes and upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Stubs
{
    /// <summary>A file held by the stand-in recorder.</summary>
    public class StandInFile
    {
        public string Name { get; set; }
        public FileTypeFlag Type { get; set; } = FileTypeFlag.Bin;
        public FileAttribute Attributes { get; set; } = FileAttribute.Deletable | FileAttribute.New;
        public byte[] Data { get; set; } = new byte[0];
        /// <summary>Seconds are kept below 32: the directory entry holds them in five bits.</summary>
        public DateTime Time { get; set; } = new DateTime(2026, 12, 1, 8, 30, 10);
        public byte Medium { get; set; }
        /// <summary>Still being recorded: its size is reported as unknown.</summary>
        public bool IsCurrent { get; set; }
    }

    public partial class StandInRecorder
    {
        private const byte CurrentFileObject = 0x09;
        private const byte CloseFileObject = 0x0d;
        private static readonly FileTypeFlag[] CurrentFileTypeCodes = { FileTypeFlag.None, FileTypeFlag.PVR, FileTypeFlag.Bin, FileTypeFlag.Event, FileTypeFlag.Log, FileTypeFlag.Setup };
        private List<StandInFile> _listing = new List<StandInFile>();
        private int _listed;
        private bool _lastWasMalformed;
        private FileTypeFlag _currentFileType;
        private StandInFile _upload;

        public List<StandInFile> Files { get; } = new List<StandInFile>();

        /// <summary>The next this-many directory replies are entries that cannot be read, sent
        /// before the next good one.</summary>
        public int MalformedEntries { get; set; }

        /// <summary>Uploads are refused.</summary>
        public bool RefuseUploads { get; set; }

        private void AddStartingFiles()
        {
            Files.Add(new StandInFile { Name = "S0001_261201.BIN", Type = FileTypeFlag.Bin, Data = Enumerable.Range(0, 1300).Select(i => (byte) i).ToArray() });
            Files.Add(new StandInFile { Name = "S0001_261201.LOG", Type = FileTypeFlag.Log, Data = Encoding.ASCII.GetBytes("08:30 recording started\r\n"), Attributes = FileAttribute.Deletable });
            Files.Add(new StandInFile { Name = "S0001_261202.BIN", Type = FileTypeFlag.Bin, Data = new byte[700], IsCurrent = true, Time = new DateTime(2026, 12, 2, 0, 0, 0) });
        }

        private void Directory(char command, byte[] data)
        {
            if (command == 'N')
            {
                var types = (FileTypeFlag) data.ToUInt16(0);
                var set = (FileAttribute) data.ToUInt16(2);
                var cleared = (FileAttribute) data.ToUInt16(4);
                _listing = Files.Where(f => (f.Type & types) != 0
                                            && (set == FileAttribute.AllAttributes || (f.Attributes & set) == set)
                                            && (cleared == FileAttribute.AllAttributes || (f.Attributes & cleared) == 0)).ToList();
                _listed = 0;
            }
            else if (data.Length == 0 && !_lastWasMalformed)
            {
                _listed++;
            }

            _lastWasMalformed = MalformedEntries > 0;
            if (_lastWasMalformed)
            {
                MalformedEntries--;
                var malformed = DirectoryEntry(new StandInFile { Name = "BAD" });
                malformed[3] = 0x07;
                Reply(command, malformed);
            }
            else
            {
                Reply(command, _listed < _listing.Count ? DirectoryEntry(_listing[_listed]) : new byte[0]);
            }
        }

        /// <summary>The 75-byte directory entry of a file.</summary>
        private static byte[] DirectoryEntry(StandInFile file)
        {
            var entry = new byte[75];
            Encoding.ASCII.GetBytes(file.Name, 0, Math.Min(file.Name.Length, 34), entry, 0);
            ((ushort) file.Type).CopyToByteArray(entry, 34);
            (file.IsCurrent ? uint.MaxValue : (uint) file.Data.Length).CopyToByteArray(entry, 38);
            ((ushort) (file.Time.Day | file.Time.Month << 5 | (file.Time.Year - 1993) << 9)).CopyToByteArray(entry, 42);
            ((ushort) (file.Time.Second | file.Time.Minute << 5 | file.Time.Hour << 11)).CopyToByteArray(entry, 44);
            entry[46] = (file.Attributes & FileAttribute.Deletable) != 0 ? (byte) 0xFF : (byte) 0;
            entry[47] = (file.Attributes & FileAttribute.New) != 0 ? (byte) 0xFF : (byte) 0;
            entry[48] = (file.Attributes & FileAttribute.Tagged) != 0 ? (byte) 0xFF : (byte) 0;
            entry[74] = file.Medium;
            return entry;
        }

        private byte[] CurrentFileEntry()
        {
            var file = Files.FirstOrDefault(f => f.IsCurrent && f.Type == _currentFileType);
            return file == null ? null : DirectoryEntry(file);
        }

        private bool SelectCurrentFileType(byte[] value)
        {
            if (value.Length != 1 || value[0] >= CurrentFileTypeCodes.Length) return false;
            _currentFileType = CurrentFileTypeCodes[value[0]];
            return true;
        }

        /// <summary>Closing a file ends its recording.</summary>
        private bool CloseFile(byte[] value)
        {
            var file = FindFile(value);
            if (file == null) return false;
            file.IsCurrent = false;
            return true;
        }

        /// <summary>The medium, then the NUL-padded name.</summary>
        private StandInFile FindFile(byte[] reference)
        {
            var name = Encoding.ASCII.GetString(reference, 1, Math.Min(34, reference.Length - 1)).TrimEnd('\0');
            return Files.FirstOrDefault(f => f.Medium == reference[0] && f.Name == name);
        }

        private StandInFile _open;

        private void OpenFile(byte[] data)
        {
            _open = FindFile(data);
            if (_open == null)
            {
                Reply('?', new byte[0]);
                return;
            }

            var size = new byte[4];
            (_open.IsCurrent ? uint.MaxValue : (uint) _open.Data.Length).CopyToByteArray(size, 0);
            Reply('F', size);
        }

        private void FileBlock(byte[] data)
        {
            if (_open == null)
            {
                Reply('?', new byte[0]);
                return;
            }

            var offset = data.ToUInt32(0);
            var count = data.ToUInt16(4);
            var block = _open.Data.Skip((int) offset).Take(count);
            Reply('G', data.Take(4).Concat(block).ToArray());
        }

        private void FileAttributes(byte[] data)
        {
            var file = FindFile(data);
            if (file == null)
            {
                Reply('?', new byte[0]);
                return;
            }

            file.Attributes = (file.Attributes | (FileAttribute) data.ToUInt16(35)) & ~(FileAttribute) data.ToUInt16(37);
            var attributes = new byte[2];
            ((ushort) file.Attributes).CopyToByteArray(attributes, 0);
            Reply('A', attributes);
        }

        /// <summary>Only a file marked deletable is deleted.</summary>
        private void KillFile(byte[] data)
        {
            var file = FindFile(data);
            if (file == null || (file.Attributes & FileAttribute.Deletable) == 0)
            {
                Reply('?', new byte[0]);
                return;
            }

            Files.Remove(file);
            Reply('K', new byte[0]);
        }

        private void StartUpload(byte[] data)
        {
            if (RefuseUploads)
            {
                Reply('U', new byte[0]);
                return;
            }

            _upload = new StandInFile { Type = (FileTypeFlag) data.ToUInt16(0), Medium = data[2], Name = Encoding.ASCII.GetString(data, 3, 34).TrimEnd('\0'), Time = Clock };
            RequestUploadData(0);
        }

        /// <summary>A block shorter than asked for is the last; the file is then stored.</summary>
        private void UploadBlock(byte[] data)
        {
            if (_upload == null || data.ToUInt32(0) != _upload.Data.Length)
            {
                Reply('U', new byte[0]);
                return;
            }

            _upload.Data = _upload.Data.Concat(data.Skip(4)).ToArray();
            if (data.Length - 4 == Constants.MAX_FILE_BLOCK_SIZE)
            {
                RequestUploadData((uint) _upload.Data.Length);
                return;
            }

            Files.Add(_upload);
            _upload = null;
            Reply('S', new byte[0]);
        }

        private void RequestUploadData(uint offset)
        {
            var request = new byte[6];
            offset.CopyToByteArray(request, 0);
            ((ushort) Constants.MAX_FILE_BLOCK_SIZE).CopyToByteArray(request, 4);
            Reply('S', request);
        }
    }
}
