/*
 * Deletes a list of directory entries from the ADR datalogger one file at a time, reporting
 * progress on the secondary bar of a dual progress view model. InternalTrigger subscribes to the
 * listener's negative-acknowledge and file-deleted events, then for each file stores it in
 * _fileToDelete and sends a kill-file request through the base class, with PerformSend supplying
 * the message. The two response handlers read the same _fileToDelete to set the task status and
 * mark the response as received. Handlers are removed and progress reset in a finally block, and
 * OnFilesDeleteComplete is raised at the end.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using log4net;
using Tormera.Common.Gui.ViewModel;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Properties;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    internal class AdrDeleteFileTask : AdrTaskBase, IDeleteFileTask
    {
        /// <summary>
        /// The file being deleted right now; it is replaced before each send and read by
        /// PerformSend and both response handlers, so a late reply would be reported against
        /// whichever file is current.
        /// </summary>
        private AdrDirectoryEntryEventArgs _fileToDelete;
        protected override ILog Logger { get; } = LogManager.GetLogger(typeof(AdrDeleteFileTask));

        public AdrDeleteFileTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
        }

        public IList<IDirectoryEntryEventArgs> FilesToDelete { get; set; }
        /// <summary>
        /// Only valid once InternalTrigger has assigned parameters.
        /// </summary>
        private ProgressViewModel Progress => parameters.Secondary;

        DualProgressWithCancelViewModel parameters;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();

            try
            {
                // Any other or missing parameter object falls back to a new view model, so
                // Progress is never null after this line.
                parameters = (commandParameters as DualProgressWithCancelViewModel) ?? new DualProgressWithCancelViewModel();
                parameters.ResetCancellationTokenSourceIfNecessary();
                CancellationTokenSource = parameters.CancellationTokenSource;

                Progress.CurrentStep = 0;
                // FilesToDelete must be set before the task is triggered; a null list throws here.
                Progress.TotalSteps = FilesToDelete.Count;
                Listener.OnNegack += HandleNegackResponse;
                Listener.OnFileDeleted += HandleDeletedResponse;
                RetryBadMessagesOfType("K");
                var failed = false;
                foreach (IDirectoryEntryEventArgs file in FilesToDelete)
                {
                    // Abort is checked only between files, so a request already sent is not cut
                    // short; the message reports confirmed deletions against the total, such as 2
                    // of 5.
                    if (AbortRequested)
                    {
                        Progress.Description = string.Format(Resources.DeleteOperationCancelled, Progress.CurrentStep, Progress.TotalSteps);
                        break;
                    }

                    _fileToDelete = file as AdrDirectoryEntryEventArgs;

                    Progress.Description = string.Format(CultureInfo.CurrentUICulture, Resources.DeletingFile, _fileToDelete?.FileName);
                    SendMessageWithRetries();
                    // Info.Status holds the outcome of the latest reply: a negative acknowledge
                    // sets Failed and a delete confirmation sets Completed.
                    failed |= Info.Status == TaskStatus.Failed;
                }

                // A file that was not deleted fails the task, whatever the files after it did.
                if (failed) Info.Status = TaskStatus.Failed;

                if (!AbortRequested)
                {
                    // CurrentStep counts only files the datalogger confirmed, since only
                    // HandleDeletedResponse advances it.
                    Progress.Description = string.Format(Resources.AdrDeleteFileTask_DeleteOperationCompleted, Progress.CurrentStep);
                }
            }
            finally
            {
                // This runs even when the loop throws, so the shared listener never keeps this
                // task's handlers.
                Listener.OnFileDeleted -= HandleDeletedResponse;
                Listener.OnNegack -= HandleNegackResponse;
                RemoveMessageHandling();

                Progress.Reset(false);
            }

            // Reached only when the loop ends without an exception.
            OnFilesDeleteComplete?.Invoke(this, EventArgs.Empty);
        }

        protected override void PerformSend()
        {
            Send.KillFile(_fileToDelete);
        }

        private void HandleNegackResponse(object sender, CommunicationEventArgs e)
        {
            Info.StatusText = string.Format(CultureInfo.CurrentUICulture, Resources.UnableToDelete, _fileToDelete.FileName);
            Info.Status = TaskStatus.Failed;
            // A refusal still counts as a reply, which ends the wait for this file while Failed
            // records the outcome.
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        private void HandleDeletedResponse(object sender, CommunicationEventArgs e)
        {
            Info.StatusText = string.Format(CultureInfo.CurrentUICulture, Resources.DeletedFile, _fileToDelete.FileName);
            Info.Status = TaskStatus.Completed;
            OnFileDeleted?.Invoke(this, _fileToDelete);
            // Advanced only after OnFileDeleted subscribers have run.
            Progress.CurrentStep += 1;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        public event FileClosedEventHandler OnFileDeleted;

        public event EventHandler OnFilesDeleteComplete;
    }
}
