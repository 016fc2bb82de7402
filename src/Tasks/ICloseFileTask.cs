/*
 * Closes each file in FilesToClose, raising OnFileClosed for every file and OnFileCloseComplete
 * when the batch finishes.
 */
using System.Collections.Generic;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface ICloseFileTask : ITormeraCommand
    {
        IList<IDirectoryEntryEventArgs> FilesToClose { get; set; }
        event System.EventHandler<IDirectoryEntryEventArgs> OnFileClosed;
        event System.EventHandler OnFileCloseComplete;
    }
}
