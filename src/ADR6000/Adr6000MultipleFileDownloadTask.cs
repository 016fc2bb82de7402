/*
 * Downloads each Adr6000DirectoryEntryEventArgs in Files from the device's /data path, in order,
 * and passes each non-empty body to OnFileDownloaded. A BeforeFileDownloaded handler can clear
 * IsDownloadable, which aborts the whole run. After each file that downloads without an abort,
 * "CollectFilesSince" in the shared context moves forward to the newest timestamp seen. Progress
 * is reported on two levels, overall file count at level one and the current file at level two. An
 * abort requested by this task or by its parent stops the loop and fails the task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Tormera.Common;
using Tormera.Communications;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;
using Tormera.Protocol;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    public class Adr6000MultipleFileDownloadTask : TaskBase, IMultipleFileDownloadTask
    {
        /// <summary>
        /// Counts the files started in this run, so after the increment it is the 1-based index of
        /// the current file.
        /// </summary>
        private int _currentFile;
        private readonly ILog _logger = LogManager.GetLogger(typeof (Adr6000MultipleFileDownloadTask));

        public Adr6000MultipleFileDownloadTask(IContext context)
        {
            _myContext = context;
        }

        protected override void InternalTrigger(object commandParameters)
        {
            // Cleared only when an abort stops the loop.
            var fullSuccess = true;
            var considerAllNewIfLaterThan = Convert.ToDateTime(_myContext.GetValue("CollectFilesSince"), CultureInfo.InvariantCulture);

            var connection = _myContext.GetValue("HttpTransfer") as IHttpTransfer;
            // The context must hold a "DeviceName" value; a missing one throws here.
            var deviceName = _myContext.GetValue("DeviceName").ToString();

            // With Files null, the status is left untouched and only the final empty progress
            // event is raised.
            if (Files != null)
            {
                _currentFile = 0;
                // Entries of other types are skipped by OfType, but they still count in the
                // Files.Count used for progress.
                foreach (var file in Files.OfType<Adr6000DirectoryEntryEventArgs>())
                {
                    if (AbortRequested)
                    {
                        fullSuccess = false;
                        break;
                    }

                    // Raised before the increment. For the third of five files the message shows 3
                    // of 5, while the level-one value is 2 of 5.
                    RaiseProgressUpdate(file.FileName, false);

                    _currentFile++;
                    
                    Info.StatusText = string.Format(CommonResources.Downloading, file.FileName);

                    // Reset to true before BeforeFileDownloaded so that a handler can clear it.
                    file.IsDownloadable = true;
                    var url = $"http://{deviceName}/data{file.UniqueKey}";

                    // The parent's abort is checked once per file and passed on to this task.
                    if(Parent!=null)
                    {
                        if (Parent.AbortRequested)
                        {
                            _logger.DebugFormat("Parent task ({0}) requested abort.", Parent.GetType().FullName);
                            this.RequestAbort();
                        }
                    }
                    if (!AbortRequested)
                    {
                        DoDownload(connection, file, url);
                    }

                    if (!AbortRequested)
                    {
                        RaiseProgressUpdate(file.FileName, true);

                        // The cut-off only moves forward. With a cut-off of 10:00, a file at 10:05
                        // raises it to 10:05, and a later file at 10:03 leaves it there.
                        if (file.FileTimeStamp > considerAllNewIfLaterThan)
                        {
                            considerAllNewIfLaterThan = file.FileTimeStamp;
                            _myContext.SetValue("CollectFilesSince", considerAllNewIfLaterThan);
                        }
                    }
                    else
                    {
                        fullSuccess = false;
                        break;
                    }
                }

                if (fullSuccess)
                {
                    Info.Status = TaskStatus.Completed;
                    Info.StatusText = Common.Resource.DOWNLOAD_SUCCESS;
                }
                else
                {
                    Info.Status = TaskStatus.Failed;
                    // Because fullSuccess is cleared only on abort, this branch normally reports
                    // the aborted text.
                    Info.StatusText = AbortRequested ? Common.Resource.TASK_ABORTED : Common.Resource.DOWNLOAD_FAIL;
                }
            }

            Thread.Sleep(200);
            // The final empty progress event is raised on every path, including when Files is
            // null.
            RaiseProgressUpdate(this, ProgressEventArgs.Empty);
        }
        
        protected override void OnMessageTimeout()
        {
        }

        /// <summary>
        /// Raises BeforeFileDownloaded, then downloads the file with a two-step progress provider
        /// whose updates are forwarded to OnProgressUpdate. Exceptions from the transfer or from
        /// OnFileDownloaded handlers are logged and rethrown, which ends the whole run. An empty
        /// body raises OnFileInvalid with reason Unknown. If a handler cleared IsDownloadable, the
        /// whole task is aborted, not only this file.
        /// </summary>
        private void DoDownload(IHttpTransfer connection, Adr6000DirectoryEntryEventArgs file, string url)
        {
            BeforeFileDownloaded?.Invoke(this, file);

            if (file.IsDownloadable)
            {
                byte[] data;
                var progress = new SimpleProgressProvider(2);

                try
                {
                    // Subscribed only for this request and removed in finally, so the provider's
                    // updates stop once the call returns or throws.
                    progress.OnProgressUpdate += RaiseProgressUpdate;
                    var description = string.Format(CultureInfo.CurrentCulture, Common.CommonResources.Downloading, file.FileName);
                    var result = connection.RetrieveUrlByHttp(url, progress, description);
                    data = result.DataB;
                }
                catch (Exception exception)
                {
                    _logger.Error($"Caught exception attempting to retrieve data from {url}", exception);
                    throw;
                }
                finally
                {
                    progress.OnProgressUpdate -= RaiseProgressUpdate;
                }
                
                if (data.Length > 0)
                {
                    if (OnFileDownloaded != null)
                    {
                        try
                        {
                            // The handler gets a new MemoryStream over the downloaded bytes, plus
                            // the file's current IsDownloadable value.
                            OnFileDownloaded(this,
                                new Adr6000FileDownloadEventArgs(file.UniqueKey, file.FileName, file.FileType,
                                    new System.IO.MemoryStream(data)) { IsDownloadable = file.IsDownloadable });
                        }
                        catch (Exception exception)
                        {
                            _logger.Error("Caught exception from OnFileDownloaded event handler.", exception);
                            throw;
                        }
                    }
                }
                else
                {
                    _logger.Debug("No data was returned. No file will be generated.");
                    OnFileInvalid?.Invoke(this, InvalidFileReason.Unknown, file);
                }
            }
            else
            {
                // The caller sees AbortRequested afterwards and stops the loop, and both progress
                // levels are reset to empty.
                this.RequestAbort();
                //NB: No need to report 100% progress if we've aborted.
                RaiseProgressUpdate(this, ProgressEventArgs.Empty);
                RaiseProgressUpdate(this, ProgressEventArgs.EmptyLevelTwo);
            }
        }

        public event FileOperationEventHandler BeforeFileDownloaded;

        public event EventHandler<IFileDownloadEventArgs> OnFileDownloaded;

        public event InvalidFileEventHandler OnFileInvalid;

        public List<IDirectoryEntryEventArgs> Files { get; set; }

        public event EventHandler<ProgressEventArgs> OnProgressUpdate;

        private readonly IContext _myContext;

        /// <summary>
        /// Raises two events. Level one is the overall count, and level two is the current file,
        /// shown as 0 of 1 when starting and 1 of 1 when done. After the second of four files
        /// completes, _currentFile is 2 and the message reads 2 of 4.
        /// </summary>
        private void RaiseProgressUpdate(string fileName, bool isComplete)
        {
            var message = string.Format(CultureInfo.CurrentUICulture, CommonResources.DownloadFileProgress,
                _currentFile + (isComplete ? 0 : 1), Files.Count);
            RaiseProgressUpdate(this, new ProgressEventArgs(message, Files.Count, _currentFile, 1));

            var downloadMessage = string.Format(CultureInfo.CurrentUICulture, CommonResources.Downloading, fileName);
            RaiseProgressUpdate(this, new ProgressEventArgs(downloadMessage, 1, isComplete ? 1 : 0, 2));
        }

        private void RaiseProgressUpdate(object sender, Tormera.Common.ProgressEventArgs args)
        {
            OnProgressUpdate?.Invoke(sender, args);
        }
    }
}
