/*
 * Steps of a file transfer exchange, from opening and block requests through to completion,
 * cancellation, abort, no response or rejection.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public enum FileState
    {
        Initializing,
        OpenRequested,
        OpenReceived,
        BlockRequested,
        BlockReceived,
        DownloadCanceled,
        DownloadComplete,
        TaskAborted,
        NoResponse,
        FileInvalid,
        Rejected
    }
}
