using System.Collections.Generic;
using System.Threading;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Protocol.Tasks;

namespace Tormera.Devices.DataCollection.Tasks
{
    /// <summary>
    /// Base for tasks a unit cannot perform: Execute never does any work and only marks the task as
    /// failed with the "not supported" text.
    /// </summary>
    internal abstract class NullTaskBase
    {
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        
        protected NullTaskBase()
        {
            Info = new TaskInfo();
        }

        public void Execute(object commandParameters)
        {
            // Info can be set to null from outside, in which case Execute leaves no status at all.
            if (Info != null)
            {
                Info.StatusText = NullTaskResources.NotSupported;
                Info.Status = TaskStatus.Failed;
            }
        }
        public void RequestAbort()
        {
            // Only records the request; none of the null tasks ever reads it, because Execute
            // finishes at once.
            AbortRequested = true;
        }

        public ITormeraCommand Parent { 
            get; 
            set;
        }
        public bool AbortRequested { get; private set; }
        public TaskInfo Info { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }
    internal class NullSynchronizeTimeTask : 
            NullTaskBase, ISynchronizeTimeTask, ITormeraCommand
    {
        internal NullSynchronizeTimeTask()
        {
            // Reports the time adjustment as denied so callers do not treat an unsupported clock
            // sync as applied.
            SynchronizationResult = TimeSynchronizationResult.TimeAdjustmentDenied;
        }
        
        #region Implementation of ISynchronizeTimeTask
        public TimeSynchronizationResult SynchronizationResult { get; set; }
        #endregion
    }
    
    internal class NullCloseConnectionTask : NullTaskBase, ICloseConnectionTask
    {
        public bool ForceClose { get; set; }
    }

    internal class NullDataSettingsTask : NullTaskBase, IDataSettingsTask
    {
        
        #region Implementation of IDataSettingsTask

        /// <summary>
        /// Intentionally empty: data types are accepted but never requested, since Execute always
        /// fails.
        /// </summary>
        public void AddDataType(ReadDataSetting dataType)
        {

        }

        public void AddAllDataTypes()
        {
            
        }

        public void ClearDataToRequest()
        {
            
        }

        #region Events
        public event System.EventHandler<DataSettingEventArgs> OnDataSetting;

        /// <summary>
        /// This event is raised when the current date/time is read from the device. 
        /// </summary>
        /// <remarks>
        /// All events in this interface are called on the thread of the background 
        /// task that detects the read. The called event handlers should not block that thread.
        /// </remarks>
        public event System.EventHandler<DateTimeEventArgs> OnDateTime;

        #endregion
        #endregion

    }

    internal sealed class NullDirectoryListTask : NullTaskBase, IDirectoryListTask
    {
        #region Implementation of IDataTaskBase

        #region Events
        public event System.EventHandler OnEndOfDirectory;


        public event System.EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;
        #endregion

        public FileTypeFlag SelectedFileTypes { get; set; }

        public FileAttributeFlag SelectedFileAttributes { get; set; }

        #endregion

    }

    internal class NullCurrentFilesTask : NullTaskBase, ICurrentFilesTask
    {

            
            #region Implementation of ICurrentFilesTask

        /// <summary>Gets or sets the selected file types to be returned. Can be OR'd together</summary>
            public FileTypeFlag SelectedFileTypes { get; set; }

            #region Events
        /// <summary>This event is raised when a current file is read from the device.</summary>
            /// <remarks>
            /// All events in this interface are called on the thread of the background 
            /// task that detects the read. The called event handlers should not block that thread.
            /// </remarks>
        public event System.EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;

        /// <summary>
        /// This event is raised when the device returns no current file after 
        /// being asked for one. Probably because one does not exist.
        /// </summary>
        /// <remarks>
        /// All events in this interface are called on the thread of the background 
        /// task that detects the read. The called event handlers should not block that thread.
        /// </remarks>
        public event CurrentFileRequestFailEventHandler OnFailToGetCurrentFile;

            #endregion

            #endregion
            
        }
    
    internal class NullCloseFileTask : NullTaskBase, ICloseFileTask
    {

        #region Public Properties
        /// <summary>
        /// Gets or sets the list of files to close.
        /// </summary>
        /// <remarks>Task executes quickest for devices that support closing multiple files.</remarks>
        public IList<IDirectoryEntryEventArgs> FilesToClose { get; set; }

        #endregion


            #region Implementation of ICloseFileTask

            #region Events
        /// <summary>
        /// Event raised after a file has been closed
        /// </summary>
        public event System.EventHandler<IDirectoryEntryEventArgs> OnFileClosed;

        public event System.EventHandler OnFileCloseComplete;
        #endregion

            #endregion
            }

    internal class NullDeleteFileTask : NullTaskBase, IDeleteFileTask
    {

        #region Public Properties
        /// <summary>
        /// Gets or sets the list of files to delete.
        /// </summary>
        public IList<IDirectoryEntryEventArgs> FilesToDelete { get; set; }

        #endregion

        #region Implementation of IDeleteFileTask

        #region Events
        public event FileClosedEventHandler OnFileDeleted;

        public event System.EventHandler OnFilesDeleteComplete;

        #endregion

        #endregion
    }

    internal class NullChangeAttributeTask : NullTaskBase, IChangeAttributeTask
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the list of files whose attribute is to be changed.
        /// </summary>
        public IList<FileAttributeEntry> FilesToChange { get; set; }

        #endregion

        #region Implementation of IChangeAttributeTask
        #region Events
        public event FileAttributeChangeEventHandler OnFileAttributes;

        public event System.EventHandler OnFileAttributesComplete;

        #endregion

        #endregion

        public NullChangeAttributeTask()
        {
            // Starts with an empty list so callers can add entries without a null check.
            FilesToChange = new List<FileAttributeEntry>();
        }

    }


    internal class NullGetTimeTask : NullTaskBase, IGetTimeTask
    {
        public System.DateTime Time
        {
            get
            {
                // Returns DateTime.MinValue as the no-time marker, because the time is never read.
                return System.DateTime.MinValue;
            }
        }
    }

    internal class NullMultipleFileDownloadTask : NullTaskBase,
                                                              IMultipleFileDownloadTask                                         
    {

        #region Implementation of IMultipleFileDownloadTask

        public List<IDirectoryEntryEventArgs> Files { get; set; }

        #region Events
        public event System.EventHandler<IFileDownloadEventArgs> OnFileDownloaded;
        public event InvalidFileEventHandler OnFileInvalid;
        public event FileOperationEventHandler BeforeFileDownloaded;


        #endregion

        #endregion

        public event System.EventHandler<ProgressEventArgs> OnProgressUpdate;

    }

    internal class NullSendConfigurationTask : NullTaskBase,ISendConfiguration
    {
        #region Implementation of ISendConfiguration

        public object Settings { get; set; }

        #region Events
        public event System.EventHandler<ProgressEventArgs> OnProgressUpdate;
        #endregion

        #endregion

        public bool ActivateAfterSending { get; set; }
    }

    internal class NullGetConfigurationTask : NullTaskBase, IGetConfiguration
    {

        public object Settings
        {
            // Always null, because no setup is ever read from the unit.
            get { return null; }
        }

        #region Implementation of IProgressProvider
        public event System.EventHandler<ProgressEventArgs> OnProgressUpdate;

        #endregion
    }

    internal class NullUploadFileTask : NullTaskBase, IUploadFileTask
    {
        public FileTypeFlag FileType { get; set; }
        public byte Media { get; set; }
        public string RemoteFileName { get; set; }
        public System.IO.Stream LocalFileStream { get; set; }
    }

    public class NullTasks : CommandFactory
    {
        public NullTasks()
        {
            Add<IGetTimeTask>(() => new NullGetTimeTask());
            Add<ISynchronizeTimeTask>(() => new NullSynchronizeTimeTask());
            Add<ICloseFileTask>(() => new NullCloseFileTask());
            Add<IChangeAttributeTask>(() => new NullChangeAttributeTask());
            Add<ICurrentFilesTask>(() => new NullCurrentFilesTask());
            Add<IMultipleFileDownloadTask>(() => new NullMultipleFileDownloadTask());
            Add<IDataSettingsTask>(() => new NullDataSettingsTask());
            Add<IDirectoryListTask>(() => new NullDirectoryListTask());
            Add<ICloseConnectionTask>(() => new NullCloseConnectionTask());
            Add<ISendConfiguration>(() => new NullSendConfigurationTask());
            Add<IGetConfiguration>(() => new NullGetConfigurationTask());
            Add<IDeleteFileTask>(() => new NullDeleteFileTask());
            Add<IUploadFileTask>(() => new NullUploadFileTask());
        }
    }
}
