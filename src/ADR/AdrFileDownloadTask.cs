/*
 * Runs one file download as a state machine driven by the listener's open, block, end-of-file and
 * negative-acknowledge events. InternalTrigger subscribes the handlers and sends the open request.
 * It then keeps asking for blocks while the last reply has left the state at OpenReceived or
 * BlockReceived. Each handler accepts a reply only in the state that expects it, and advances
 * CurrentFileState. The bytes gather in a MemoryStream, which Finish rewinds and hands to
 * OnFileDownloaded. Finish turns a state still waiting for a reply into NoResponse, and an abort
 * into DownloadCanceled.
 */
using System;
using System.IO;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Common.Events;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Downloads one file: opens it on its medium, reads it block by block from the start, and
    /// hands it over whole in OnFileDownloaded. An empty file ends as FileInvalid and a refused
    /// open as Rejected, both with the status Fail.
    /// </summary>
    public class AdrFileDownloadTask : AdrTransferTaskBase, IProgressProvider
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrFileDownloadTask));
        /// <summary>
        /// Size from the open reply. It is long.MaxValue for a file still being recorded, so for
        /// such a file the loop ends on the end-of-file signal.
        /// </summary>
        private long _fileSize;
        /// <summary>
        /// Bytes taken so far, which is also the offset of the next block to ask for.
        /// </summary>
        private long _received;
        /// <summary>
        /// Set by an empty block or by the end-of-file message, and stops the block loop.
        /// </summary>
        private bool _endOfFile;
        /// <summary>
        /// Created anew for each run; the download event args hand out this same stream.
        /// </summary>
        private MemoryStream _file;

        public AdrFileDownloadTask(string fileName, FileTypeFlag fileType, byte mediaNumber, TaskInfo info, IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
            FileName = fileName;
            FileType = fileType;
            MediaNumber = mediaNumber;
            Info = info;
        }

        public string FileName { get; set; }
        public FileTypeFlag FileType { get; set; }
        public byte MediaNumber { get; set; }
        public FileState CurrentFileState { get; private set; }

        public event EventHandler<IFileDownloadEventArgs> OnFileDownloaded;
        public event RequestBlockEventHandler OnRequestingBlock;
        public event OpenFileEventHandler OnOpeningFile;
        public event EventHandler<ProgressEventArgs> OnProgressUpdate;

        protected override ILog Logger => _logger;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            Info.Name = Common.Resource.DOWNLOAD_FILE_NAME;
            Info.Description = Common.Resource.DOWNLOAD_FILE_DESCRIPTION;
            Info.Status = TaskStatus.Running;
            Info.ProgressPercent = 0;
            // Reset on each run so that bytes and end-of-file state from a previous run are not
            // carried over.
            _file = new MemoryStream();
            _received = 0;
            _endOfFile = false;
            // The args wrap the stream the blocks are written to, so they hold the whole file once
            // the loop ends.
            var download = new FileDownloadEventArgs(FileName, FileType, MediaNumber, _file);

            Listener.OnOpenFile += HandleOpenFile;
            Listener.OnFileBlock += HandleFileBlock;
            Listener.OnFileDownloaded += HandleEndOfFile;
            Listener.OnNegack += HandleNegack;
            // Bad messages of types F and G, the open and block replies, are retried until
            // RemoveMessageHandling undoes this.
            RetryBadMessagesOfType("F", "G");
            try
            {
                OnOpeningFile?.Invoke(download);
                CurrentFileState = FileState.OpenRequested;
                // If Exchange reports success but the size is 0, the state becomes FileInvalid,
                // which the loop condition does not accept.
                if (Exchange(() => Send.SendOpenFile(FileName, MediaNumber)) && _fileSize == 0)
                {
                    CurrentFileState = FileState.FileInvalid;
                }

                // A Rejected, TaskAborted or still-waiting state left by the last exchange ends
                // the loop.
                while (CurrentFileState == FileState.OpenReceived || CurrentFileState == FileState.BlockReceived)
                {
                    // For example, with a 1000-byte file and a maximum block size of at least
                    // 1000, one block brings _received to 1000, and the next pass ends as
                    // DownloadComplete.
                    if (_endOfFile || _received >= _fileSize)
                    {
                        CurrentFileState = FileState.DownloadComplete;
                        break;
                    }

                    var offset = _received;
                    // The last block asks only for what is left. For a file still being recorded,
                    // _fileSize - _received stays huge, so every request is for the maximum size.
                    var blockSize = Math.Min(Constants.MAX_FILE_BLOCK_SIZE, _fileSize - _received);
                    OnRequestingBlock?.Invoke(offset, blockSize);
                    Info.StatusText = Common.Resource.DOWNLOAD_REQUEST_BLOCK;
                    CurrentFileState = FileState.BlockRequested;
                    // The reply handlers move the state on. If no reply arrives, the state stays
                    // BlockRequested and the loop stops.
                    Exchange(() => Send.SendGetFileBlock(offset, blockSize));
                }
            }
            finally
            {
                // Handlers are removed even when an exchange throws, so later traffic on the same
                // listener does not reach this task.
                Listener.OnOpenFile -= HandleOpenFile;
                Listener.OnFileBlock -= HandleFileBlock;
                Listener.OnFileDownloaded -= HandleEndOfFile;
                Listener.OnNegack -= HandleNegack;
                RemoveMessageHandling();
            }

            Finish(download);
        }

        private void Finish(FileDownloadEventArgs download)
        {
            // An abort overrides every state except a finished download.
            if (AbortRequested && CurrentFileState != FileState.DownloadComplete)
            {
                CurrentFileState = FileState.DownloadCanceled;
            }
            else if (CurrentFileState == FileState.OpenRequested || CurrentFileState == FileState.BlockRequested)
            {
                // A request left without an accepted reply counts as no response.
                CurrentFileState = FileState.NoResponse;
            }

            Info.ProgressPercent = 100;
            // Every state other than DownloadComplete, including Rejected and FileInvalid, ends as
            // Fail. The text is the cancelled one only for DownloadCanceled, and the
            // invalid-download one otherwise.
            if (CurrentFileState != FileState.DownloadComplete)
            {
                _logger.DebugFormat("Download of {0} ended as {1}.", FileName, CurrentFileState);
                Info.Status = TaskStatus.Fail;
                Info.StatusText = CurrentFileState == FileState.DownloadCanceled ? Common.Resource.DOWNLOAD_CANCELED : Common.Resource.DOWNLOAD_INVALID;
                return;
            }

            Info.Status = TaskStatus.Success;
            Info.StatusText = Common.Resource.DOWNLOAD_SUCCESS;
            // Rewound so that a handler reads the file from its start.
            _file.Position = 0;
            OnFileDownloaded?.Invoke(this, download);
        }

        /// <summary>
        /// A file the recorder is still recording reports its size as 0xFFFFFFFF and is read to its
        /// last block.
        /// </summary>
        private void HandleOpenFile(object sender, AdrOpenFileEventArgs e)
        {
            // An open reply arriving in any other state is ignored.
            if (CurrentFileState != FileState.OpenRequested) return;
            // uint.MaxValue maps to long.MaxValue, which also turns off the percentage updates in
            // HandleFileBlock.
            _fileSize = e.FileSize == uint.MaxValue ? long.MaxValue : e.FileSize;
            CurrentFileState = FileState.OpenReceived;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        /// <summary>
        /// Only the block asked for is taken; a repeated or stray block is dropped. A block without
        /// data is the end of the file.
        /// </summary>
        private void HandleFileBlock(object sender, AdrFileBlockEventArgs e)
        {
            // e.Index must equal _received, the offset that was asked for. For example, after 512
            // bytes only a block with Index 512 is written.
            if (CurrentFileState != FileState.BlockRequested || e.Index != _received) return;
            _file.Write(e.Data, 0, e.Data.Length);
            _received += e.Data.Length;
            _endOfFile = e.Data.Length == 0;
            if (_fileSize != long.MaxValue)
            {
                // Integer arithmetic: for example, 1536 of 4096 bytes gives 37 percent.
                Info.ProgressPercent = (byte) (_received * 100 / _fileSize);
                OnProgressUpdate?.Invoke(this, new ProgressEventArgs(FileName, _fileSize, _received, 2));
            }

            CurrentFileState = FileState.BlockReceived;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        private void HandleEndOfFile(object sender, CommunicationEventArgs e)
        {
            // An end-of-file message counts only as the reply to a block request. BlockReceived
            // lets the loop see _endOfFile and finish.
            if (CurrentFileState != FileState.BlockRequested) return;
            _endOfFile = true;
            CurrentFileState = FileState.BlockReceived;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        private void HandleNegack(object sender, CommunicationEventArgs e)
        {
            // A negative acknowledge counts only while a reply is awaited.
            if (InternalTaskState != ADRTaskState.WaitingForResponse) return;
            // After the open request it rejects the file; after a block request it aborts the
            // download. Either state ends the loop.
            CurrentFileState = CurrentFileState == FileState.OpenRequested ? FileState.Rejected : FileState.TaskAborted;
            InternalTaskState = ADRTaskState.NegackReceived;
        }
    }
}
