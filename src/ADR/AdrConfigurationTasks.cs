/*
 * Reads and writes a recorder's setup one object per exchange, following the steps an
 * AdrSetupFileConfigurationWalker yields for a setup file. On reading, each step runs an
 * AdrGetObjectTask as a child task and, when it completes, lets the step take in the data. On
 * sending, each step's Write is called and an AdrSetObjectTask runs unless the step's data is
 * empty. Both loops stop on an abort or on the first failure. Each step raises a progress event,
 * the end of the walk raises an empty one, and Info.Done is set only when no parent task runs the
 * task.
 */
using System;
using System.Globalization;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Protocol.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Reads the recorder's setup objects into the device's study configuration, one step of the
    /// configuration walk at a time. An object the recorder does not have is skipped.
    /// </summary>
    public class AdrGetConfigurationTask : AdrTaskBase, IGetConfiguration
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrGetConfigurationTask));
        /// <summary>
        /// Source of StudyConfiguration, which the walker walks and the steps read into.
        /// </summary>
        private readonly DataDeviceBase _device;

        public AdrGetConfigurationTask(DataDeviceBase device, IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
            _device = device;
        }

        public event EventHandler<ProgressEventArgs> OnProgressUpdate;

        /// <summary>
        /// The device's study configuration, which the task fills.
        /// </summary>
        public object Settings => _device.StudyConfiguration;

        protected override ILog Logger => _logger;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            Info.Status = TaskStatus.Running;
            Info.StatusText = CommonResources.ReadingConfiguration;
            var walker = new AdrSetupFileConfigurationWalker(_device.StudyConfiguration);
            // Given nothing, the walker yields the first step; given the current step, it yields
            // the following one; null ends the walk. An abort is checked before each step, so an
            // object already under way still finishes.
            for (var step = walker.GetNextConfigurationStep(); step != null && !AbortRequested; step = walker.GetNextConfigurationStep(step))
            {
                // Progress carries the step's name together with its in-process and completed step
                // counts.
                OnProgressUpdate?.Invoke(this, new ProgressEventArgs(step.Name, step.StepsInProcess, step.StepsCompleted, 1));
                // A fresh TaskInfo for each object keeps the child's status apart from this task's
                // Info, which the loop reads afterwards. Retries and timeout are passed on to the
                // child.
                var get = new AdrGetObjectTask(Listener, Send) { Info = new TaskInfo(), Setting = step.ObjectId, MessageRetries = MessageRetries, MessageTimeout = MessageTimeout };
                // Retries of the child are raised as retry events of this task.
                get.OnMessageRetry += RaiseMessageRetryEvent;
                get.Execute(this);
                // The step takes the decoded data into the configuration only after a completed
                // get.
                if (get.Info.Status == TaskStatus.Completed)
                {
                    step.Read();
                }
                else if (!get.OperationNotSupported)
                {
                    // Reached only when the recorder neither sent data nor refused the object. A
                    // refused object falls through, and the walk goes on.
                    _logger.DebugFormat("Reading {0} failed.", step);
                    Info.Status = TaskStatus.Failed;
                    Info.StatusText = Common.Resource.ConfigurationRetrievalFailed;
                    break;
                }
            }

            // A failure set inside the loop keeps its own text. Otherwise an abort counts as a
            // failure and a full walk as a completion.
            if (Info.Status != TaskStatus.Failed)
            {
                Info.Status = AbortRequested ? TaskStatus.Failed : TaskStatus.Completed;
                Info.StatusText = AbortRequested ? Common.Resource.TASK_ABORTED : string.Empty;
            }

            // Progress ends at 100 and an empty progress event marks the end, whatever the
            // outcome.
            Info.ProgressPercent = 100;
            OnProgressUpdate?.Invoke(this, ProgressEventArgs.Empty);
            // When the task runs as a child of another task, setting Done is left to that parent.
            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }
        }
    }

    /// <summary>
    /// Writes a setup file to the recorder object by object, in the order of the configuration
    /// walk. Objects that hold no value, such as those the recorder did not have when the
    /// configuration was read, are not sent. An ADR takes each object into use as it is written.
    /// </summary>
    public class AdrSendConfigurationTask : AdrTaskBase, ISendConfiguration
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrSendConfigurationTask));
        private readonly DataDeviceBase _device;
        /// <summary>
        /// Null unless a setup file was assigned through Settings.
        /// </summary>
        private IAdrSetupFile _settings;

        public AdrSendConfigurationTask(DataDeviceBase device, IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
            _device = device;
        }

        public event EventHandler<ProgressEventArgs> OnProgressUpdate;

        /// <summary>
        /// The setup file to send; the device's study configuration unless another is given.
        /// </summary>
        public object Settings
        {
            get => _settings ?? _device.StudyConfiguration;
            // A value that is not an IAdrSetupFile leaves the field null, so the getter falls back
            // to the study configuration.
            set => _settings = value as IAdrSetupFile;
        }

        public bool ActivateAfterSending { get; set; } = true;

        protected override ILog Logger => _logger;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            Info.Status = TaskStatus.Running;
            var walker = new AdrSetupFileConfigurationWalker((IAdrSetupFile) Settings);
            for (var step = walker.GetNextConfigurationStep(); step != null && !AbortRequested; step = walker.GetNextConfigurationStep(step))
            {
                OnProgressUpdate?.Invoke(this, new ProgressEventArgs(step.Name, step.StepsInProcess, step.StepsCompleted, 1));
                // Write is called before the length check below, which reads the step's data.
                step.Write();
                // With empty data no request is sent for this object, and the loop moves on to the
                // next step.
                if (((AdrConfigurationStep) step).Data.Data.Length == 0) continue;

                var set = new AdrSetObjectTask(Listener, Send) { Info = new TaskInfo(), Setting = step.ObjectId, MessageRetries = MessageRetries, MessageTimeout = MessageTimeout };
                set.OnMessageRetry += RaiseMessageRetryEvent;
                set.Execute(this);
                // Any status other than Completed, a refusal included, stops the walk. Objects
                // before this one have already been written by then.
                if (set.Info.Status != TaskStatus.Completed)
                {
                    _logger.DebugFormat("Writing {0} failed.", step);
                    Info.Status = TaskStatus.Failed;
                    // The text names the object that was not taken by its id.
                    Info.StatusText = string.Format(CultureInfo.CurrentCulture, "The recorder did not take {0}.", step.ObjectId.GetId());
                    break;
                }
            }

            // Unlike reading, no status text is set on success or on abort.
            if (Info.Status != TaskStatus.Failed)
            {
                Info.Status = AbortRequested ? TaskStatus.Failed : TaskStatus.Completed;
            }

            Info.ProgressPercent = 100;
            OnProgressUpdate?.Invoke(this, ProgressEventArgs.Empty);
            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }
        }
    }
}
