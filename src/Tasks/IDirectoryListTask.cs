/*
 * Lists the device directory filtered by file type and attribute. It raises one event for each
 * entry and OnEndOfDirectory when the listing ends.
 */
using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface IDirectoryListTask : ITormeraCommand
    {
        event EventHandler OnEndOfDirectory;
        event EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;
        FileTypeFlag SelectedFileTypes { get; set; }
        FileAttributeFlag SelectedFileAttributes { get; set; }

    }
}
