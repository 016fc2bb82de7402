/*
 * Basic file identity: a unique key, the file name and the file type.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public interface IFileEventArgs
    {
        string UniqueKey { get; }
        string FileName { get; }
        FileTypeFlag FileType { get; }
    }
}
