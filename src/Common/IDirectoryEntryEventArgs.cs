/*
 * One directory listing entry: it extends the basic file details with size, timestamp, media name
 * and flags for new and current.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    public interface IDirectoryEntryEventArgs : IFileEventArgs
    {
        long FileSize { get; }
        bool IsNew { get; set; }
        bool IsCurrent { get; set; }
        DateTime FileTimeStamp { get; }
        string MediaName { get; }
    }
}
