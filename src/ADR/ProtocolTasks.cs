/*
 * Callback signatures for opening a file, requesting blocks, monitor command outcomes and the
 * status of setting a setup object.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public delegate void OpenFileEventHandler(Common.IFileEventArgs fileEventArgs);
    /// <summary>
    /// Offset and block size are longs, the same types that IAdrSend.SendGetFileBlock takes.
    /// </summary>
    public delegate void RequestBlockEventHandler(long offset, long blockSize);
    public delegate void MonitorCommandEventHandler(object sender, Common.ResponseState state);
    public delegate void SetObjectStatusEventHandler(object sender, AdrSetObjectStatusEventArgs e);
}
