using System;
using System.Collections.Generic;
using System.Globalization;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Asks the device to select each chosen file type in turn, then reads back the directory entry
    /// for that type.
    /// </summary>
    public class AdrCurrentFilesTask : AdrTaskBase, ICurrentFilesTask
    {
        log4net.ILog logger = log4net.LogManager.GetLogger(typeof(AdrCurrentFilesTask));
        #region Constructors

        /// <summary>
        /// This constructor is to be used by the serializer to restore the object.
        /// </summary>
        public AdrCurrentFilesTask(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
            // Throws if the base constructor did not set Info, because this overload has no
            // TaskInfo argument.
            InitInfo();
            InitResource();
        }
        /// <summary>
        /// This constructor is used to create a new task.
        /// </summary>
        /// <param name="typesOfFiles">Types of files to get.</param>
        /// <param name="info">Task info.</param>
        public AdrCurrentFilesTask(FileTypeFlag typesOfFiles, TaskInfo info, IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
            SelectedFileTypes = typesOfFiles;
            Info = info;
            InitInfo();
            InitResource();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Override logger abstract
        /// </summary>
        protected override log4net.ILog Logger
        {
            get
            {
                return logger;
            }
        }

        /// <summary>
        /// Property which is set before the task is added to the queue.
        /// The property is set with the types of files to get from the
        /// remote system.
        /// </summary>
        public FileTypeFlag SelectedFileTypes { get; set; }


        #endregion
        /// <summary>
        /// Initializes the info objects progress and status data
        /// </summary>
        private void InitInfo()
        {
            if (Info == null)
            {
                throw new ArgumentNullException("TaskInfo", "Info property not set.");
            }
            Info.UseDefaultStatusText = false;
            Info.ProgressPercent = 0;
            Info.Status = TaskStatus.NotStarted;
        }

        /// <summary>
        /// This method sets the resource strings into their variables.
        /// </summary>
        protected void InitResource()
        {
            m_strProgress = Common.Resource.CURRENT_FILE_PROGRESS;
            m_strSuccess = Common.Resource.CURRENT_FILE_SUCCESS;
            m_strFail = Common.Resource.CURRENT_FILE_FAIL;

            if (Info != null)
            {
                Info.Name = Common.Resource.CURRENT_FILE_NAME;
                Info.Description = Common.Resource.CURRENT_FILE_DESCRIPTION;
            }
        }

        /// <summary>
        /// Override the Execute method
        /// </summary>
        /// <param name="commandParameters">Not used.</param>
        protected override void InternalTrigger(object commandParameters)
        {
            List<FileTypeFlag> fileTypes = new List<FileTypeFlag>();
            int numberOfFileTypes = 0;
            bool fileResponse = true;
            FileTypeFlag typeOfFile = FileTypeFlag.None;
            int FileProgress = 0;
            int ProgressPerType = 0;

            VerifyRequiredProperties();
            long start = System.Environment.TickCount;

            // The order of these checks fixes the request order: Bin, PVR, Log, Event. Setup is
            // never requested here.
            if ((SelectedFileTypes & FileTypeFlag.Bin) > 0)
            {
                ++numberOfFileTypes;
                fileTypes.Add(FileTypeFlag.Bin);
            }
            if ((SelectedFileTypes & FileTypeFlag.PVR) > 0)
            {
                ++numberOfFileTypes;
                fileTypes.Add(FileTypeFlag.PVR);
            }
            if ((SelectedFileTypes & FileTypeFlag.Log) > 0)
            {
                ++numberOfFileTypes;
                fileTypes.Add(FileTypeFlag.Log);
            }
            if ((SelectedFileTypes & FileTypeFlag.Event) > 0)
            {
                ++numberOfFileTypes;
                fileTypes.Add(FileTypeFlag.Event);
            }

            // Throws DivideByZeroException when no supported type is selected. Example: three
            // types give 33% each, and the final 100% is forced below.
            ProgressPerType = 100 / numberOfFileTypes;

            Info.ProgressPercent = 0;
            foreach (var fileType in fileTypes)
            {
                typeOfFile = fileType;
                Info.StatusText = string.Format(CultureInfo.CurrentUICulture, m_strProgress, fileType);
                logger.DebugFormat(CultureInfo.InvariantCulture, "{0}% - {1}", Info.ProgressPercent, Info.StatusText);
                fileResponse = RequestCurrentFile(fileType);
                if (!fileResponse)
                {
                    RaiseFileFailEvent(fileType);
                    // The first failure stops the loop, and the later types are not requested.
                    break;
                }
                else
                {
                    FileProgress += ProgressPerType;
                    Info.ProgressPercent = (byte)FileProgress;
                }
            }
            if (fileResponse)
            {
                Info.Status = TaskStatus.Done;
                Info.StatusText = m_strSuccess;
            }
            else
            {
                Info.Status = TaskStatus.Failed;
                Info.StatusText = string.Format(m_strFail, typeOfFile);
            }
            Info.ProgressPercent = 100;
            logger.DebugFormat(CultureInfo.InvariantCulture, "{0}% - {1}", Info.ProgressPercent, Info.StatusText);
            // Done is set only at top level, so a parent task can finish its own sequence first.
            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }
            long end = System.Environment.TickCount;
            long diff = end - start;
            logger.DebugFormat(CultureInfo.InvariantCulture, "CurrentFileTask.Execute took {0} milliseconds.", diff);
        }

        /// <summary>
        /// Attempt to get the specified file from the remote system.
        /// </summary>
        /// <param name="typeOfFile">
        /// The type of file to attempt to get.
        /// </param>
        /// <returns>bool
        /// true - success.
        /// false - failed
        /// </returns>
        private bool RequestCurrentFile(FileTypeFlag typeOfFile)
        {
            bool returnFlag = false;
            byte pvTypeFilesFlag = 0x0;
            byte[] pvFileTypeRequestBytes = new byte[5];
            byte[] pvFileTypeResultBytes = new byte[3];

            switch (typeOfFile)
            {
                case FileTypeFlag.PVR:
                    // These codes identify the file type on the device. Any type without a case
                    // sends 0.
                    pvTypeFilesFlag = 0x01;
                    break;
                case FileTypeFlag.Bin:
                    pvTypeFilesFlag = 0x02;
                    break;
                case FileTypeFlag.Event:
                    pvTypeFilesFlag = 0x03;
                    break;
                case FileTypeFlag.Log:
                    pvTypeFilesFlag = 0x04;
                    break;
                case FileTypeFlag.Setup:
                    pvTypeFilesFlag = 0x05;
                    break;
                default:
                    break;
            }

            pvFileTypeRequestBytes[0] = 0x09;
            pvFileTypeRequestBytes[1] = 0x03;
            pvFileTypeRequestBytes[2] = 0x02;
            pvFileTypeRequestBytes[3] = 0x01;
            pvFileTypeRequestBytes[4] = pvTypeFilesFlag;

            pvFileTypeResultBytes[0] = 0x09;
            pvFileTypeResultBytes[1] = 0x05;
            pvFileTypeResultBytes[2] = 0x00;

            logger.DebugFormat(CultureInfo.InvariantCulture, "{0} : RequestCurrentFile().", System.Environment.TickCount);
            var setupTask = new AdrSetupObjTask(SetupObjectDirection.Set, pvFileTypeRequestBytes, Info, Listener, Send);
            setupTask.OnMessageRetry += oTask_OnMessageRetry;
            setupTask.MessageRetries = MessageRetries;
            setupTask.MessageTimeout = MessageTimeout;
            setupTask.ParentProtocolTask = this;
            setupTask.Execute();
            setupTask.OnMessageRetry -= oTask_OnMessageRetry;
            // The result is read only when the set request succeeded, because the same Info status
            // carries both outcomes.
            if (Info.Status == TaskStatus.Done)
            {

                if (FileTypeSet != null)
                {
                    FileTypeSet(this, new AdrSetObjectStatusEventArgs(Send.ComId, true));
                }
                setupTask = new AdrSetupObjTask(SetupObjectDirection.Get, pvFileTypeResultBytes, Info, Listener, Send);
                setupTask.OnMessageRetry += oTask_OnMessageRetry;
                setupTask.OnSetupObjectData += oTask_OnSetupObjectData;
                setupTask.MessageRetries = MessageRetries;
                setupTask.MessageTimeout = MessageTimeout;
                setupTask.ParentProtocolTask = this;
                setupTask.Execute();
                setupTask.OnMessageRetry -= oTask_OnMessageRetry;
                setupTask.OnSetupObjectData -= oTask_OnSetupObjectData;
            }
            if (Info.Status == TaskStatus.Done)
            {
                returnFlag = true;
            }
            else
            {
                returnFlag = false;
            }
            return returnFlag;
        }

        /// <summary>
        /// Required for creating FailEvent Args with DIC-level File Type Enum
        /// </summary>
        /// <param name="typeOfFile"></param>
        private void RaiseFileFailEvent(FileTypeFlag typeOfFile)
        {
            //Call back for Status Message/Event Log to catch dual failures (task return Failure after we call NotStarted)
            if (OnFailToGetCurrentFile != null)
            {
                OnFailToGetCurrentFile(this, typeOfFile);
            }
        }

        private void oTask_OnMessageRetry(object sender, MessageRetryEventArgs e)
        {
            RaiseMessageRetryEvent(this, e.RetryNumber);
        }

        /// <summary>
        /// Receive event of directory entries will send it up the chain.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="data">EventArgs containing a byte array data.</param>
        private void oTask_OnSetupObjectData(object sender, EventArgs<byte[]> data)
        {
            if (data.Value.Length >= 4)
            {
                byte length = data.Value[3];

                // Only entries exactly 75 bytes long (0x4B) are forwarded; other lengths are
                // dropped, but the response still counts as received.
                if (length == Constants.DIRECTORY_ENTRY_SIZE)
                {
                    byte[] dirEntryData = new byte[length];
                    Array.Copy(data.Value, 4, dirEntryData, 0, length);
                    OnDirectoryEntry?.Invoke(this, new AdrDirectoryEntryEventArgs(Send.ComId, dirEntryData));
                }
            }
            // Marks the response as received even when no entry was forwarded, which lets the get
            // request finish.
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        /// <summary>
        /// private member holds progres resource string
        /// </summary>
        private string m_strProgress;

        /// <summary>
        /// private member holds sucess resource string
        /// </summary>
        private string m_strSuccess;

        /// <summary>
        /// private member holds fail resource string
        /// </summary>
        private string m_strFail;


        /// <summary>
        /// Event for when a single directory entry arrives.
        /// </summary>
        public event EventHandler<DirectoryEntryEventArgsBase> OnDirectoryEntry;

        /// <summary>
        /// Event for when we fail to get a current file
        /// </summary>
        public event CurrentFileRequestFailEventHandler OnFailToGetCurrentFile;

        #region IDevicePVCurrentFileGet Members


        /// <summary>
        /// Event used to indicate that a single file type has been set.
        /// </summary>
        public event SetObjectStatusEventHandler FileTypeSet;
        #endregion
    }
}
