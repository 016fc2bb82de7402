/*
 * Uploads LocalFileStream to the device as RemoteFileName, tagged with a file type and a media
 * byte.
 */
using System.IO;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface IUploadFileTask:ITormeraCommand
    {
        FileTypeFlag FileType { get; set; }
        byte Media { get; set; }
        string RemoteFileName { get; set; }
        Stream LocalFileStream { get; set; }
    }
}
