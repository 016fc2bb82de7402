/*
 * Event signatures for file tasks: three pass a sender and a directory entry. The invalid-file
 * handler also passes a reason, and the current-file failure handler passes only the file type.
 */
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public delegate void FileAttributeChangeEventHandler(object sender, IDirectoryEntryEventArgs e);
    public delegate void FileOperationEventHandler(object sender, IDirectoryEntryEventArgs e);
    public delegate void FileClosedEventHandler(object sender, IDirectoryEntryEventArgs e);
    public delegate void InvalidFileEventHandler(object sender, InvalidFileReason reason, IDirectoryEntryEventArgs e);
    public delegate void CurrentFileRequestFailEventHandler(object sender, FileTypeFlag typeOfFile);
}
