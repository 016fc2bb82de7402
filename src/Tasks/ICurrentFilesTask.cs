/*
 * Fetches the current files of the types chosen in SelectedFileTypes and reports each one as a
 * directory entry. When a file cannot be fetched, the failure event names its file type.
 */
using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface ICurrentFilesTask : ITormeraCommand
    {
        FileTypeFlag SelectedFileTypes { get; set; }
        event EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;
        event CurrentFileRequestFailEventHandler OnFailToGetCurrentFile;
    }
}
