/*
 * Downloads each file in Files and reports progress as it goes. BeforeFileDownloaded fires ahead
 * of each file, OnFileDownloaded carries its content, and OnFileInvalid gives a reason when a file
 * fails.
 */
using System.Collections.Generic;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface IMultipleFileDownloadTask : ITormeraCommand, IProgressProvider
    {
        event FileOperationEventHandler BeforeFileDownloaded;
        event System.EventHandler<IFileDownloadEventArgs> OnFileDownloaded;
        event InvalidFileEventHandler OnFileInvalid;
        List<IDirectoryEntryEventArgs> Files { get; set; }
    }
}
