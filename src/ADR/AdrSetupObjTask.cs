using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Common.Events;
using Tormera.Protocol;
using TaskStatus = Tormera.Common.TaskStatus;
using ADRSetupFile = Tormera.Devices.DataCollection.ADR.Setup.ADRSetupFile;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Gets or sets one setup object on the recorder, retrying on timeout, and reports whether the
    /// operation succeeded in Info.Status.
    /// </summary>
    public class AdrSetupObjTask : AdrTaskBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrSetupObjTask));
        /// <summary>
        /// The direction that the setup object request is heading, either Get or Set.
        /// </summary>
        private readonly SetupObjectDirection _mEDir;

        /// <summary>
        /// The data portion of the setup object to work on.
        /// </summary>
        private readonly byte[] _mBObjectData;

        /// <summary>
        /// If Apply, this is if the set portion of the operation succeeded.
        /// </summary>
        private bool _mFSetSucceeded;


        /// <summary>
        /// Constructor for AdrSetupObjTask.
        /// </summary>
        /// <param name="dir">The direction of travel being used for the setup object.</param>
        /// <param name="objectData">The object data, stripped of it's leading, direction and length fields.</param>
        /// <param name="info">Task info structure to monitor tasks progress.</param>
        /// <param name="listener">The listener which provides the task with the responses to the outbound messages.</param>
        /// <param name="sendUsing">The comm layer encapsulation to use to send the command.</param>
        public AdrSetupObjTask(SetupObjectDirection dir, byte[] objectData, TaskInfo info,
                                                IAdrListener listener, IAdrSend sendUsing) :
            base( listener, sendUsing)
        {
            this._mEDir = dir;
            this._mBObjectData = objectData;
            this.InternalTaskState = ADRTaskState.Initializing;
            this.Info = info;
            this.InitInfo();
        }

        protected override ILog Logger
        {
            get { return _logger; }
        }

        #region private methods

        /// <summary>
        /// Initializes the TaskInfo structure with the default values for this task type.
        /// </summary>
        private void InitInfo()
        {
            ValidateParameter.IsNotNull<TaskInfo>(() => this.Info, "Info property not set.");

            this.Info.Description = Resource.GetFirmwareVersion;
            this.Info.Name = Resource.GetFirmwareVersion;
            this.Info.ProgressPercent = 0;
            this.Info.Status = TaskStatus.Pending;
        }

        #endregion private methods

        #region event handlers

        /// <summary>
        /// The setup object data has arrived as the result of a GetSetupObject
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="data">The data encapsulated in an event args object.</param>
        private void m_oListener_OnSetupObjectData(object sender, EventArgs<byte[]> data)
        {
            // Subscribers get the raw object bytes before the state change releases the waiting
            // send loop.
            if (this.OnSetupObjectData != null)
            {
                this.OnSetupObjectData(sender, data);
            }

            this.InternalTaskState = ADRTaskState.ResponseReceived;
        }

        #endregion event handlers

        #region events
        /// <summary>
        /// Indicates that Setup Object Data has been received.
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> OnSetupObjectData;
        #endregion Events

        /// <summary>
        /// Entry point into task.
        /// </summary>
        /// <param name="commandParameters">not used in this instance.</param>
        protected override void InternalTrigger(object commandParameters)
        {
            this.VerifyRequiredProperties();
            // Handlers are attached for this run only, so the shared listener does not keep the
            // task alive or hand it later replies.
            this.Listener.OnSetupObjectData += this.m_oListener_OnSetupObjectData;
            this.Listener.OnSetSetupObjectResponse += m_oListener_OnSetSetupObjectResponse;
            Listener.OnNegack += m_oListener_OnNegack;
            // TickCount is in milliseconds and wraps around, so the logged delta is only
            // meaningful for short runs.
            var start = Environment.TickCount;
            int tryCount = 1;
            // One first attempt plus MessageRetries retries. With the default of 2 retries there
            // are 3 tries at 33% each, and progress is forced to 100 afterwards.
            int maxTries = (this.MessageRetries + 1 );
            byte percentage = (byte)(100 / maxTries);

            InternalTaskState = ADRTaskState.WaitingForResponse;
            this.Info.Status = TaskStatus.Started;

            // The loop ends on the first reply, negack or cancel, or when the tries run out.
            while (this.WaitingForResponse() && tryCount <= maxTries)
            {
                if (tryCount > 1)
                {
                    RaiseMessageRetryEvent(this, tryCount - 1);
                }

                this.Info.ProgressPercent += percentage;
                this.SendMessageWaitForReplyWithTimeout();
                tryCount++;
            }

            this.Listener.OnSetupObjectData -= this.m_oListener_OnSetupObjectData;
            this.Listener.OnSetSetupObjectResponse -= m_oListener_OnSetSetupObjectResponse;
            Listener.OnNegack -= m_oListener_OnNegack;

            // Set progress to 100%
            this.Info.ProgressPercent = 100;
            
            // Set the business logic return status accordingly
            switch (this.InternalTaskState)
            {
                case ADRTaskState.ResponseReceived:
                {
                    if (_mEDir == SetupObjectDirection.Get)
                    {
                        this.Info.Status = TaskStatus.Completed;
                    }
                    else
                    {
                        // For a Set, a reply only counts as success if the recorder reported
                        // success.
                        this.Info.Status = (this._mFSetSucceeded) ? TaskStatus.Completed : TaskStatus.Failed;
                    }
                }
                    break;

                case ADRTaskState.WaitingForResponse:
                case ADRTaskState.NoResponse:
                    this.Info.Status = TaskStatus.Failed;
                    // Still waiting after the last try is recorded as NoResponse.
                    InternalTaskState = ADRTaskState.NoResponse;
                    break;
                case ADRTaskState.Canceled:
                    this.Info.Status = TaskStatus.Failed;
                    break;
                case ADRTaskState.NegackReceived:
                    this.Info.Status = TaskStatus.Failed;
                    break;
                default:
                    this.Info.Status = TaskStatus.Failed;
                    break;
            }

            // This eliminates a race condition where the subtask is done
            // but the monitoring caller of the subtask's trigger hasn't 
            // yet noticed that we're done, so the enclosing task hangs
            // because it mistakes a subtask as being incomplete and
            // terminates via message timeout.
            if (ParentProtocolTask == null)
            {
                this.Info.Done = true;
            }
            var stop = Environment.TickCount;
            var delta = stop - start;
            _logger.DebugFormat("AdrSetupObjTask.InternalTrigger took {0} milliseconds.", delta);
        }

        protected override void PerformSend()
        {
            if (_logger.IsDebugEnabled)
            {
                try
                {
                    // The hex dump is built only when debug logging is on, because formatting
                    // every byte costs time.
                    IEnumerable<string> hexbytelist = _mBObjectData.Select(d => string.Format("{0:X2}", d));
                    _logger.DebugFormat("PerformSend({0},{1})", string.Join(",", hexbytelist.ToArray()), _mEDir);
                }
                catch (Exception x)
                {
                    _logger.Debug("Cannot convert object data to hexadecimal", x);
                }
            }

            this.Send.SendSetupObject(this._mBObjectData, this._mEDir);
        }

        private void m_oListener_OnNegack(object sender, CommunicationEventArgs e)
        {
            InternalTaskState = ADRTaskState.NegackReceived;
        }

        /// <summary>
        /// Set replies carry a success flag. The state changes even when it is false, so the loop
        /// stops instead of retrying.
        /// </summary>
        private void m_oListener_OnSetSetupObjectResponse(object sender, AdrSetObjectStatusEventArgs e)
        {
            _mFSetSucceeded = e.Success;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }
    }
}
