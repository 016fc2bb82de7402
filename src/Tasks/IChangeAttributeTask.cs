/*
 * Changes the attributes of the files listed in FilesToChange. It raises OnFileAttributes for each
 * file and OnFileAttributesComplete when the work ends.
 */
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using System.Collections.Generic;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface IChangeAttributeTask : ITormeraCommand
    {
        IList<FileAttributeEntry> FilesToChange { get; set; }
        event FileAttributeChangeEventHandler OnFileAttributes;
        event System.EventHandler OnFileAttributesComplete;
    }
}
