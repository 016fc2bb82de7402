/*
 * A downloaded file: its directory details plus the whole file content held in memory.
 */
using System.IO;

namespace Tormera.Devices.DataCollection.Common
{
    public interface IFileDownloadEventArgs : IDirectoryEntryEventArgs, IFileEventArgs
    {
        MemoryStream TheFile { get; }
    }
}
