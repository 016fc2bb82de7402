/*
 * Deletes each file in FilesToDelete, raising OnFileDeleted for every file and
 * OnFilesDeleteComplete at the end.
 */
using System.Collections.Generic;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface IDeleteFileTask : ITormeraCommand
    {
        IList<IDirectoryEntryEventArgs> FilesToDelete { get; set; }
        event FileClosedEventHandler OnFileDeleted;
        event System.EventHandler OnFilesDeleteComplete;
    }
}
