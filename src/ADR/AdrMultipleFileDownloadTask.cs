/*
 * Downloads, in order, each ADR directory entry in Files. It reuses one child AdrFileDownloadTask
 * and retargets it at each entry's medium, name and type. The child shares this task's listener,
 * sender, retry count, timeout and cancellation source, and its download, block, open-file and
 * retry events are passed on to this task's subscribers. _currentFile and _currentEntry record
 * which file is in progress, and the progress messages and relayed events read them. An invalid or
 * rejected file is reported through OnFileInvalid and skipped. A cancelled download, any other
 * failure, or an abort request stops the loop and fails the whole task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
	public class AdrMultipleFileDownloadTask : AdrTaskBase, IMultipleFileDownloadTask
	{
        private readonly ILog _logger = LogManager.GetLogger(typeof (AdrMultipleFileDownloadTask));
        private IDirectoryEntryEventArgs _currentEntry;
		/// <summary>
		/// Counts the files already started. The progress text and the progress percent are both
		/// computed from it.
		/// </summary>
		private int _currentFile;
		private readonly ProgressAndStatusPropagation _propagateStatus;

		public event FileOperationEventHandler BeforeFileDownloaded;
        public event EventHandler<IFileDownloadEventArgs> OnFileDownloaded;
		public event InvalidFileEventHandler OnFileInvalid;
		public event RequestBlockEventHandler OnRequestingBlock;
		public event OpenFileEventHandler OnOpeningFile;
        public event EventHandler<ProgressEventArgs> OnProgressUpdate;
		public List<IDirectoryEntryEventArgs> Files	{ get; set; }

		public AdrMultipleFileDownloadTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
		{
			Files = new List<IDirectoryEntryEventArgs>();
			InternalInitResource();
			_propagateStatus = new ProgressAndStatusPropagation(null, RaiseProgressUpdate);
		}

		private void InternalInitResource()
		{
			if (Info != null)
			{
                Info.Name = Common.Resource.DOWNLOAD_FILES_NAME;
                Info.Description = Common.Resource.DOWNLOAD_FILES_DESCRIPTION;
			}
		}

		protected override ILog Logger
		{
			get { return _logger; }
		}

		private void VerifyLocalProperties()
		{
			if (Files == null)
			{
				throw new InvalidOperationException("The Files property must be set before triggering the task.");
			}
		}

		protected override void InternalTrigger(object commandParameters)
		{
			bool success = true;
			VerifyRequiredProperties();
			VerifyLocalProperties();
			Info.Status = TaskStatus.Running;

			var childInfo = new TaskInfo();

			// One TaskInfo is shared by every file's run, and its Status is read after each
			// Execute to judge that file.
			var oDownloadFileTask = new AdrFileDownloadTask(string.Empty, FileTypeFlag.Bin, 0, childInfo, Listener, Send) { ParentProtocolTask = this, MessageRetries = MessageRetries, MessageTimeout = MessageTimeout, CancellationTokenSource = CancellationTokenSource };
			oDownloadFileTask.OnFileDownloaded += HandleFileDownloaded;
			oDownloadFileTask.OnRequestingBlock += HandleRequestingBlock;
			oDownloadFileTask.OnOpeningFile += HandleOpeningFile;
			oDownloadFileTask.OnMessageRetry += RaiseMessageRetryEvent;

			_currentFile = 0;

			// Entries of any other type are skipped without notice, but they still count in
			// Files.Count, so the totals in progress messages include them.
			foreach (var e in Files.OfType<AdrDirectoryEntryEventArgs>())
			{
				_logger.DebugFormat("Attempting to download file {0}", e.FileName);
				_currentEntry = e;
				// The abort request is checked before each file, so a file already downloading is
				// finished before the loop stops.
				if (AbortRequested)
				{
					success = false;
					break;
				}
				// This is raised before _currentFile is incremented, so it shows the file about to
				// start as "n of total".
				RaiseProgressUpdate();
				_currentFile++;

				Info.StatusText = string.Format(CommonResources.Downloading, e.FileName);

				oDownloadFileTask.MediaNumber = (byte) e.MediumIndex;
				oDownloadFileTask.FileName = e.FileName;
				oDownloadFileTask.FileType = e.FileType;
				try
				{
					// Binding inside try/finally makes sure the child's status events are detached
					// even if Execute throws.
					_propagateStatus.BindToEvents(oDownloadFileTask);
					oDownloadFileTask.Execute(this);
				}
				finally
				{
					_propagateStatus.UnbindFromEvents(oDownloadFileTask);
				}
				
				if (childInfo.Status == TaskStatus.Fail)
				{
					_logger.DebugFormat("File download task failed on {0}. Reason = {1}", e.FileName, oDownloadFileTask.CurrentFileState);
					switch (oDownloadFileTask.CurrentFileState)
					{
						case FileState.FileInvalid:
							// An invalid file is reported as zero length, and a rejected file as a
							// negack from the device. In both cases success stays true and the
							// loop moves on to the next file.
							RaiseInvalidFileEvent(InvalidFileReason.ZeroLength, e);  
							break;
						case FileState.Rejected:
							RaiseInvalidFileEvent(InvalidFileReason.NegackFromADR, e);  
							break;
						case FileState.DownloadCanceled:
							// A cancelled download also requests an abort of this task, so the
							// final status text reports the task as aborted.
							RequestAbort();
							success = false;
							break;
						default:
							success = false;
							break;
					}
				}
				else
				{
				    RaiseProgressUpdate();
				}

				if (!success)
				{
					break;
				}
			}

			if (success)
			{
				Info.Status = TaskStatus.Success;
				Info.StatusText = Common.Resource.DOWNLOAD_SUCCESS;
			}
			else
			{
				Info.Status = TaskStatus.Fail;
				Info.StatusText = AbortRequested ? Common.Resource.TASK_ABORTED : Common.Resource.DOWNLOAD_FAIL;
			}

			Info.ProgressPercent = 100;
			Info.Done = true;
			Thread.Sleep(200);
		    // Empty arguments mark the final progress notification after Done has been set.
		    RaiseProgressUpdate(this, ProgressEventArgs.Empty);
		}

		private void RaiseProgressUpdate()
		{
			// Worked example with 3 files: before the first file, _currentFile is 0 and the text
			// reads 1 of 3. After the first file it reads 2 of 3. After the last file,
			// _currentFile is 3 and the value is clamped to 3 rather than 4.
			var currFile = _currentFile >= Files.Count ? Files.Count : _currentFile + 1;
			var msg = string.Format(CultureInfo.CurrentUICulture, CommonResources.DownloadFileProgress, currFile, Files.Count);
			RaiseProgressUpdate(this, new ProgressEventArgs(msg, Files.Count, _currentFile, 1));
		}

		private void RaiseProgressUpdate(object sender, ProgressEventArgs args)
		{
            if(OnProgressUpdate != null)
            {
                OnProgressUpdate(sender, args);
            }
		}

		private void RaiseInvalidFileEvent(InvalidFileReason reason, IDirectoryEntryEventArgs e)
		{
		    if(OnFileInvalid != null)
            {
                OnFileInvalid(this, reason, e);
            }
		}

		private void HandleFileDownloaded(object sender, IFileDownloadEventArgs e)
		{
			// Worked example: when the second of 4 files finishes, _currentFile is 2, giving 2 *
			// 100 / 4 = 50 percent.
			Info.ProgressPercent = (byte)((_currentFile * 100) / Files.Count);
			// The directory entry's IsNew flag is copied onto the download event, so subscribers
			// see whether the file was marked new.
			if (_currentEntry.IsNew) e.IsNew = true;
		    if(OnFileDownloaded != null)
            {
                OnFileDownloaded(this, e);
            }
		}

		private void HandleRequestingBlock(long offset, long blockSize)
		{
		    if(OnRequestingBlock != null)
            {
                OnRequestingBlock(offset, blockSize);
            }
		}

		private void HandleOpeningFile(IFileEventArgs fileEventArgs)
		{
			// Subscribers get the directory entry for the file about to open before the child's
			// open-file details are passed on.
			if(BeforeFileDownloaded != null)
            {
				BeforeFileDownloaded(this, _currentEntry);
			}
			if(OnOpeningFile != null)
            {
				OnOpeningFile(fileEventArgs);
			}
		}
	}
}
