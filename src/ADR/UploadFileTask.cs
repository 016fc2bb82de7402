/*
 * Runs an upload as a loop of exchanges: first the start request, then one block for each request
 * the recorder makes, until a request with offset uint.MaxValue marks the end. Listener events
 * fill _request or mark a rejection. The loop reads each block from LocalFileStream at the offset
 * and length the recorder asked for. Handlers are attached only for the run and removed in
 * finally, and the outcome is judged afterwards from _request and _rejected.
 */
using System;
using System.IO;
using log4net;
using Tormera.Common;
using Tormera.Common.Extensions;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Sends a file to the recorder. After the start request the recorder asks for the file block
    /// by block, and says it has the whole file with a request that carries no block; it may
    /// instead refuse the upload.
    /// </summary>
    public class UploadFileTask : AdrTransferTaskBase, IUploadFileTask
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(UploadFileTask));
        private UploadFileRequest _request;
        private bool _rejected;

        public UploadFileTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
        }

        public FileTypeFlag FileType { get; set; }
        public byte Media { get; set; }
        public string RemoteFileName { get; set; }
        public Stream LocalFileStream { get; set; }

        protected override ILog Logger => _logger;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            if (LocalFileStream == null)
            {
                throw new InvalidOperationException("The LocalFileStream property must be set before the task is triggered.");
            }

            Info.Status = TaskStatus.Running;
            Info.ProgressPercent = 0;
            // These are reset on each trigger so that a result left over from an earlier run
            // cannot count as completion.
            _rejected = false;
            _request = null;
            Listener.UploadDataRequested += HandleDataRequest;
            Listener.FileUploadRejected += HandleRejection;
            Listener.OnNegack += ProcessNegackAsTaskFailure;
            RetryBadMessagesOfType("S", "U");
            try
            {
                var sending = Exchange(() => Send.SendStartUploadFile(FileType, Media, RemoteFileName));
                while (sending && _request.Offset != uint.MaxValue)
                {
                    // A local copy makes the lambda below send this block's offset even if a
                    // handler replaces _request during the exchange.
                    var request = _request;
                    var block = LocalFileStream.ReadBlock(request.Offset, request.Length);
                    if (LocalFileStream.Length > 0)
                    {
                        // For example, offset 1000 with a 500-byte block of a 3000-byte file gives
                        // 1500 * 100 / 3000 = 50. Min caps the value at 100, and the length check
                        // avoids dividing by zero for an empty file.
                        Info.ProgressPercent = (byte) Math.Min(100, (request.Offset + block.Length) * 100 / LocalFileStream.Length);
                    }
                    sending = Exchange(() => Send.SendFileBlock(request.Offset, block));
                }
            }
            finally
            {
                Listener.UploadDataRequested -= HandleDataRequest;
                Listener.FileUploadRejected -= HandleRejection;
                Listener.OnNegack -= ProcessNegackAsTaskFailure;
                RemoveMessageHandling();
            }

            // Only the end-marker request counts as success; a refusal or silence leaves _request
            // null or at some other offset.
            var uploaded = _request != null && _request.Offset == uint.MaxValue;
            Info.ProgressPercent = 100;
            Info.Status = uploaded ? TaskStatus.Completed : TaskStatus.Failed;
            // A refusal reports the task as aborted, and any other failure reports no response.
            Info.StatusText = uploaded ? string.Empty : (_rejected ? Common.Resource.TASK_ABORTED : Common.Resource.NO_RESPONSE);
            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }
        }

        private void HandleDataRequest(object sender, EventArgs<UploadFileRequest> e)
        {
            // Requests that arrive outside a wait are ignored, so a late or repeated request
            // cannot change the block in flight.
            if (InternalTaskState != ADRTaskState.WaitingForResponse) return;
            _request = e.Value;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        private void HandleRejection(object sender, EventArgs e)
        {
            if (InternalTaskState != ADRTaskState.WaitingForResponse) return;
            _logger.DebugFormat("The recorder refused the upload of {0}.", RemoteFileName);
            _rejected = true;
            Info.Status = TaskStatus.Failed;
            InternalTaskState = ADRTaskState.NegackReceived;
        }
    }
}
