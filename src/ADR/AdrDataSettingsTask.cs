using System;
using System.Collections.Generic;
using System.Globalization;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// This task give the user the ability to request the ADR datalogger for the following information: 
    ///  * Date and Time
    ///  * System Current
    ///  * Solar Current
    ///  * Charger Current
    ///  * Temperature
    ///  * Battery Voltage
    ///  * ADC inputs
    /// </summary>
    public class AdrDataSettingsTask : AdrTaskBase, IDataSettingsTask
    {
        #region Private Members

        private bool _reading;
        private string _currentDirection;

        /// <summary>
        /// Used as a set: key and value are the same setting. AddDataType skips a setting already
        /// present, and AddAllDataTypes clears first, so Add never meets a duplicate key.
        /// </summary>
        private readonly Dictionary<ReadDataSetting, ReadDataSetting> _dataToRequest = new Dictionary<ReadDataSetting, ReadDataSetting>();
        private readonly Dictionary<ReadDataSetting, String> _stringLookup = new Dictionary<ReadDataSetting, String>();

        private readonly ILog _logger = LogManager.GetLogger(typeof (AdrDataSettingsTask));

        #endregion

        #region Constructor(s)

        /// <param name="listener">The listener that is managing the response messages</param>
        /// <param name="sendUsing">The object used to send messages to the data logger</param>
        internal AdrDataSettingsTask(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
            // Tasks start in the read direction. The flag only picks the wording of the
            // description and progress text; the same read request is sent either way.
            _reading = true;
        }
        
        #endregion

        #region Public Properties and Events

        /// <summary>
        /// Indicates that a <see cref="DataSettingEventArgs"/> response has been created by the task 
        /// object based upon a message from the ADR datalogger.
        /// </summary>
        public event EventHandler<DataSettingEventArgs> OnDataSetting;

        public event EventHandler<DateTimeEventArgs> OnDateTime;
        #endregion

        #region Public Methods

        /// <summary>
        /// Call this to only request specific types of data setting information from the ADR
        /// datalogger.  
        /// </summary>
        /// <param name="dataType">A data setting which is to be requested.</param>
        /// <seealso cref="AddAllDataTypes()"/>
        public void AddDataType(ReadDataSetting dataType)
        {
            if (!_dataToRequest.ContainsKey(dataType))
            {
                _dataToRequest.Add(dataType, dataType);
            }
        }

        /// <summary>
        /// Call this to add all available setting types to be requested from the ADR
        /// data logger.
        /// </summary>
        /// <remarks>
        /// This will also reset any settings types you have requested via the AddDataType() method.
        /// </remarks>
        /// <seealso cref="AddDataType"/>
        public void AddAllDataTypes()
        {
            _dataToRequest.Clear();
            _dataToRequest.Add(ReadDataSetting.DateTime, ReadDataSetting.DateTime);
            _dataToRequest.Add(ReadDataSetting.SystemCurrent, ReadDataSetting.SystemCurrent);
            _dataToRequest.Add(ReadDataSetting.SolarCurrent, ReadDataSetting.SolarCurrent);
            _dataToRequest.Add(ReadDataSetting.ChargerCurrent, ReadDataSetting.ChargerCurrent);
            _dataToRequest.Add(ReadDataSetting.Temperature, ReadDataSetting.Temperature);
            _dataToRequest.Add(ReadDataSetting.BatteryVoltage, ReadDataSetting.BatteryVoltage);
            _dataToRequest.Add(ReadDataSetting.ADCInput1, ReadDataSetting.ADCInput1);
            _dataToRequest.Add(ReadDataSetting.ADCInput2, ReadDataSetting.ADCInput2);
            _dataToRequest.Add(ReadDataSetting.ADCInput3, ReadDataSetting.ADCInput3);
        }

        /// <summary>
        /// Clears the current list of setting types to request.
        /// </summary>
        public void ClearDataToRequest()
        {
            _dataToRequest.Clear();
        }
        #endregion

        #region Protected Properties

        protected bool SettingDirectionRead
        {
            get { return _reading; }
            set
            {
                _reading = value;
            }
        }
        #endregion

        #region Protected Methods

        protected override ILog Logger => _logger;
        #endregion

        #region Protected Methods

        /// <summary>
        /// Labels used only for status text. A setting without an entry falls back to its enum name
        /// in GetDataString. The lookup is cleared first, so a task triggered again fills it anew.
        /// </summary>
        protected void InitResource()
        {
            _stringLookup.Clear();
            // Initialize a string list to use with Data setting.
            _stringLookup.Add(ReadDataSetting.ADCInput1, Devices.DataCollection.Common.Resource.DATA_SETTING_ADC1);
            _stringLookup.Add(ReadDataSetting.ADCInput2, Devices.DataCollection.Common.Resource.DATA_SETTING_ADC2);
            _stringLookup.Add(ReadDataSetting.ADCInput3, Devices.DataCollection.Common.Resource.DATA_SETTING_ADC3);
            _stringLookup.Add(ReadDataSetting.BatteryVoltage, Devices.DataCollection.Common.Resource.DATA_SETTING_BATTERY);
            _stringLookup.Add(ReadDataSetting.SystemCurrent, Devices.DataCollection.Common.Resource.DATA_SETTING_SYS_CURRENT);
            _stringLookup.Add(ReadDataSetting.SolarCurrent, Devices.DataCollection.Common.Resource.DATA_SETTING_SOLAR_CURRENT);
            _stringLookup.Add(ReadDataSetting.ChargerCurrent, Devices.DataCollection.Common.Resource.DATA_SETTING_CHARGER_CURRENT);
            _stringLookup.Add(ReadDataSetting.Temperature, Devices.DataCollection.Common.Resource.DATA_SETTING_TEMPERATURE);
            _stringLookup.Add(ReadDataSetting.DateTime, Devices.DataCollection.Common.Resource.DATA_SETTING_DATETIME);
        }

        #region BaseProtocolTask Methods

        /// <summary>
        /// Handles all the logic of requesting data settings, listening for responses, 
        /// </summary>
        protected override void InternalTrigger(object commandParameters)
        {
            // Must run before the loop, because DoDataSetting builds its progress text from these
            // labels.
            InitResource();

            // Bring up the listener.  The settings don't affect any other parts of the task.  So, maybe
            // just access the listener directly.
            BindToListenerEvents();

            VerifyRequiredProperties();

            if (_reading)
            {
                _currentDirection = Devices.DataCollection.Common.Resource.DATA_SETTING_DIR_READ;
                Info.Description = string.Format(Devices.DataCollection.Common.Resource.DATA_SETTING_DESCRIPTION, Devices.DataCollection.Common.Resource.DATA_SETTING_DIR_READ);
            }
            else
            {
                _currentDirection = Devices.DataCollection.Common.Resource.DATA_SETTING_DIR_WRITE;
                Info.Description = string.Format(Devices.DataCollection.Common.Resource.DATA_SETTING_DESCRIPTION,
                    Devices.DataCollection.Common.Resource.DATA_SETTING_DIR_WRITE);
            }

            var initialTickCount = Environment.TickCount;

            Info.ProgressPercent = 0;
            // Integer division. With all nine settings, 100 / 9 = 11, so the loop reaches 99 and
            // the line after it sets 100. With nothing selected the count is 0, and 100 is used
            // instead to avoid dividing by zero.
            var percentIncrement = _dataToRequest.Count > 0 ? 100 / _dataToRequest.Count : 100;

            // Settings are requested one at a time. SendFor tells PerformSend which one to ask
            // for, and the first setting that fails stops the rest.
            foreach (var type in _dataToRequest.Keys)
            {
                SendFor = type;
                if (!DoDataSetting())
                {
                    // If we have failed to get a response (ACK) after all of our retries, give up.
                    break;
                }
                Info.ProgressPercent += (byte) percentIncrement;
            }

            // The listener is shared with other tasks, so this task's handlers go once it is done.
            Listener.OnDataSetting -= Listener_OnDataSetting;
            Listener.OnDateTime -= Listener_OnDateTime;
            Listener.OnNegack -= Listener_OnNegack;
            RemoveMessageHandling();

            // Forced to 100 whether or not every setting succeeded, to cover the rounding loss and
            // the early break.
            Info.ProgressPercent = 100;
            // The outcome comes from the state left by the last request. A negative
            // acknowledgement is not listed, so it falls to the default branch and reports a
            // failure.
            switch (InternalTaskState)
            {
                case ADRTaskState.ResponseReceived:
                    Info.StatusText = Resource.DATA_SETTING_SUCCESS;
                    Info.Status = TaskStatus.Completed;
                    break;
                case ADRTaskState.NoResponse:
                    Info.StatusText = Resource.NO_RESPONSE;
                    Info.Status = TaskStatus.Failed;
                    break;
                case ADRTaskState.Canceled:
                    Info.StatusText = Resource.TASK_ABORTED;
                    Info.Status = TaskStatus.Failed;
                    break;
                default:
                    // With nothing selected no request is sent, so the default branch can tell
                    // "nothing chosen" apart from a failed request.
                    Info.StatusText = _dataToRequest.Count > 0 ? Resource.DATA_SETTING_FAIL : Resource.DATA_SETTING_NO_SELECTION;
                    Info.Status = TaskStatus.Failed;
                    break;
            }

            // If we don't have a parent task, we're done.  Go ahead
            // and mark the task as done.
            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }

            if (_logger.IsDebugEnabled)
            {
                var endTickCount = Environment.TickCount;
                // TickCount is an int that wraps. The unchecked subtraction still gives the right
                // elapsed time across one wrap.
                var duration = endTickCount - initialTickCount;
                _logger.DebugFormat("SetupObjectTask.Execute took {0} milliseconds.", duration);
            }
        }

        private void BindToListenerEvents()
        {
            // The handlers are attached before any send, so a quick reply is not missed.
            Listener.OnDataSetting += Listener_OnDataSetting;
            Listener.OnDateTime += Listener_OnDateTime;
            Listener.OnNegack += Listener_OnNegack;
            RetryBadMessagesOfType("D");
        }

        private ReadDataSetting SendFor { get; set; }

        protected override void PerformSend()
        {
            Send.SendReadDataSetting(SendFor);
        }

        private bool DoDataSetting()
        {
            // The first pass is the original send, and resends begin at retries 2. Example: with
            // MessageRetries 2, sends is 3, and retry events are raised with 1 and 2.
            var retries = 1;
            var sends = MessageRetries + 1;

            _logger.DebugFormat("{0}: DoDataSetting() - {1}.", Environment.TickCount, SendFor);
            InternalTaskState = ADRTaskState.WaitingForResponse;
            Info.StatusText = string.Format(CultureInfo.CurrentUICulture, Devices.DataCollection.Common.Resource.DATA_SETTING_PROGRESS, _currentDirection, GetDataString(SendFor));

            // The loop ends as soon as a handler moves the state away from WaitingForResponse, or
            // when every send is used up.
            while ((WaitingForResponse()) && (retries <= sends))
            {
                if (retries > 1)
                {
                    // If retries is 2 then we are doing our 1st attempt to resend the DataSetting message.
                    RaiseMessageRetryEvent(this, retries - 1);
                }

                SendMessageWaitForReplyWithTimeout();
                retries++;
            }

            bool result;
            switch (InternalTaskState)
            {
                case ADRTaskState.ResponseReceived:
                    result = true;
                    break;
                // Still waiting, or waiting for a retry, after the last send means no reply arrived.
                // NoResponse is recorded so that the final switch reports it.
                case ADRTaskState.WaitingForResponse:
                case ADRTaskState.NoResponseRetryPending:
                    result = false;
                    InternalTaskState = ADRTaskState.NoResponse;
                    break;
                // A negative acknowledgement or a cancel keeps its own state, so the caller's
                // switch can tell them apart.
                default:
                    result = false;
                    break;
            }

            return result;
        }

        private string GetDataString(ReadDataSetting eType)
        {
            // Settings without a label still show something readable.
            return _stringLookup.ContainsKey(eType) ? _stringLookup[eType] : eType.ToString();
        }

        /// <summary>
        /// Provides the required logic to handle a response message from the data logger that provides
        /// data setting information.  
        /// </summary>
        /// <param name="sender">The listener providing the message</param>
        /// <param name="e">Event arguments containing the message from the datalogger</param>
        private void Listener_OnDataSetting(object sender, DataSettingEventArgs e)
        {
            // Because we are reading, and we've gotten a message, we can
            // assume that the task has finished at this point, so let's mark
            // it as done, report on that so the thing that is kicked off this 
            // task knows that we're done here, 
            // Rather than worry about it, raise the event now and forget about it
            OnDataSetting.Raise(this, e);

            // If we are here, we successfully received the data we wanted and
            // have set all our internal values.  There is nothing left to do here
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        /// <summary>
        /// The date and time reply comes through its own event, but it ends the wait the same way a
        /// data setting reply does.
        /// </summary>
        private void Listener_OnDateTime(object sender, DateTimeEventArgs e)
        {
            // Because we are reading, and we've gotten a message, we can
            // assume that the task has finished at this point, so let's mark
            // it as done, report on that so the thing that is kicked off this 
            // task knows that we're done here, 
            // Rather than worry about it, raise the event now and forget about it
            OnDateTime.Raise(this, e);

            // If we are here, we successfully received the data we wanted and
            // have set all our internal values.  There is nothing left to do here
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        /// <summary>
        /// Ends the retry loop at once; DoDataSetting then returns false and the remaining settings
        /// are skipped.
        /// </summary>
        private void Listener_OnNegack(object sender, CommunicationEventArgs e)
        {
            InternalTaskState = ADRTaskState.NegackReceived;
        }
        #endregion

        #endregion
    }
}
