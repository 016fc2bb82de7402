using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Protocol;
using TaskStatus = Tormera.Common.TaskStatus;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Shared send, wait and retry machinery for recorder tasks, driven by InternalTaskState and a
    /// wake-up event.
    /// </summary>
    public abstract class AdrTaskBase : TaskBase
    {
        protected IAdrSend Send;
        protected abstract ILog Logger { get; }

        private ADRTaskState _taskState;
        private readonly object _taskStateLock = new object();
        private readonly AutoResetEvent _waitingForTaskStateChange = new AutoResetEvent(false);

        protected ADRTaskState InternalTaskState
        {
            get { return _taskState; }
            set
            {
                lock (_taskStateLock)
                {
                    // Repeated sets of the same state do not signal, so waiters only wake on a real
                    // change.
                    if (_taskState == value)
                        return;

                    _taskState = value;
                    Logger.DebugFormat("{0} Task state is now {1}", GetType().Name, _taskState);
                    // Wakes SendMessageWaitForReplyWithTimeout immediately instead of at its next 500
                    // ms poll.
                    _waitingForTaskStateChange.Set();
                }
            }
        }

        protected IAdrListener Listener { get; private set; }
        private EventHandler<BadMessageEventArgs> _badMessageEventHandler;

        protected AdrTaskBase(IAdrListener listener, IAdrSend sendUsing)
        {
            ValidateParameter.IsNotNull<IAdrListener>(() => listener, Resource.ListenerNotSet);
            ValidateParameter.IsNotNull<IAdrSend>(() => sendUsing, "Outgoing IAdrSend instance must be set.");

            Listener = listener;
            Send = sendUsing;

            Info = new TaskInfo();
            //Common.Task constructor as well as these, has defaults so.
            MessageRetries = (int) CommDefaults.Retries;
            MessageTimeout = (int) CommDefaults.Timeout; // seconds
        }

        /// <summary>
        /// Verifies that all objects required to run the task have been set before the task is triggered.
        /// </summary>
        protected void VerifyRequiredProperties()
        {
            if (Info == null)
            {
                throw new InvalidOperationException(
                    "The Info property must be set before the task is triggered.");
            }

            if (Listener == null)
            {
                throw new InvalidOperationException(
                    "The Listener property must be set before the task is triggered.");
            }
        }

        /// <summary>
        /// Sends a message, waits for the response or timeout and resends it according to the retry setting.
        /// </summary>
        protected void SendMessageWithRetries()
        {
            var start = System.Environment.TickCount;
            int tryCount = 1;

            int maxTries = this.MessageRetries + 1;
            // Integer division leaves remainders unaccounted for, which is why progress is set to
            // 100 after the loop.
            byte percentage = (byte)(100 / maxTries);

            InternalTaskState = ADRTaskState.WaitingForResponse;
            Info.Status = TaskStatus.Started;

            while (WaitingForResponse() && tryCount <= maxTries)
            {
                if (tryCount > 1)
                {
                    Info.StatusText = String.Format(System.Globalization.CultureInfo.CurrentUICulture, "Retrying (Attempt {0})", tryCount);
                    RaiseMessageRetryEvent(this, tryCount - 1);
                }

                Info.ProgressPercent += percentage;
                SendMessageWaitForReplyWithTimeout();

                tryCount++;
            }

            // Set progress to 100%
            Info.ProgressPercent = 100;

            // Set the business logic return status accordingly
            SetReturnState();

            // This eliminates a race condition where the subtask is done
            // but the monitoring caller of the subtask's trigger hasn't 
            // yet noticed that we're done, so the enclosing task hangs
            // because it mistakes a subtask as being incomplete and
            // terminates via message timeout.
            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }
            var now = System.Environment.TickCount;
            var delta = now - start;
            Logger.DebugFormat("{0}.SendMessageWithRetries took {1} milliseconds.", GetType().Name, delta);
        }

        /// <summary>
        /// Sets the inner state to waiting for target response then sends the linked message.
        /// Waits until a response has been received or the function times out.
        /// Call this from within task implementations instead of sending the message
        /// directly. Use SetReturnState to set the task based on the result of the call.
        /// </summary>
        protected void SendMessageWaitForReplyWithTimeout()
        {
            var listener = Listener;
            try
            {
                try
                {
                    // The listener must be started before sending, or a fast reply could arrive
                    // unrouted. The finally block always stops it, even on exceptions.
                    listener.Start(this);
                    InternalTaskState = ADRTaskState.WaitingForResponse;
                    PerformSend();

                    StartMessageTimer();
                    // The 500 ms wait is a poll so that AbortRequested is noticed even without a
                    // state change.
                    while (InternalTaskState == ADRTaskState.WaitingForResponse && !AbortRequested)
                    {
                        if (!_waitingForTaskStateChange.WaitOne(500))
                        {
                            if( Tormera.Protocol.Properties.Settings.Default.VerboseCommunicationsDump)
                                Logger.DebugFormat( "SendMessageWaitForReplyWithTimeout - Task state has not changed from: {0}", InternalTaskState );
                        }
                    }
                }
                catch (Exception x)
                {
                    Logger.Debug("Exception observed in AdrTaskBase.SendMessageWaitForReplyWithTimeout", x);
                    throw;
                }
            }
            finally
            {
                listener.Stop(this);
            }
        }

        /// <summary>
        /// Sets the state of the task based on how it responded.
        /// Most tasks will have simple rules that follow this
        /// pattern.  It may be reasonable in derived classes
        /// to use this with additional enumeration cases for more
        /// complex tasks.
        /// </summary>
        protected virtual void SetReturnState()
        {
            switch (InternalTaskState)
            {
                // Success leaves Info.Status as it is; the caller or derived class decides the
                // final status.
                case ADRTaskState.ResponseReceived:
                    break;

                case ADRTaskState.WaitingForResponse:
                case ADRTaskState.NoResponseRetryPending:
                case ADRTaskState.NoResponse:
                    Info.Status = TaskStatus.Failed;
                    InternalTaskState = ADRTaskState.NoResponse;
                    break;

                default:
                    Info.Status = TaskStatus.Failed;
                    break;
            }
        }

        /// <summary>
        /// Perform the commTask.Send call, based on specific requirements.
        /// </summary>
        protected virtual void PerformSend()
        {
        }
 
        protected virtual bool WaitingForResponse()
        {
            bool rval = false;

            // An abort overrides any other state, so the retry loop stops.
            if (this.AbortRequested) InternalTaskState = ADRTaskState.Canceled;

            switch (InternalTaskState)
            {
                case ADRTaskState.WaitingForResponse:
                // A timed-out attempt counts as still waiting, so the retry loop sends again.
                case ADRTaskState.NoResponseRetryPending:
                    rval = true;
                    break;

                case ADRTaskState.Initializing:
                case ADRTaskState.ResponseReceived:
                case ADRTaskState.NegackReceived:
                case ADRTaskState.NoResponse:
                case ADRTaskState.Canceled:
                default:
                    break;
            }

            return rval;
        }

        /// <summary>
        /// Overrride called when the timeout fires, deriving classes should take note
        /// if they need to do additional cleanup or state adjustment.
        /// </summary>
        protected override void OnMessageTimeout()
        {
            // Only an attempt still waiting is moved to retry. A reply that arrived first is not
            // overwritten, even one that arrives on the listener's thread at the same moment.
            lock (_taskStateLock)
            {
                if (InternalTaskState == ADRTaskState.WaitingForResponse)
                    InternalTaskState = ADRTaskState.NoResponseRetryPending;
            }
        }

        /// <summary>
        /// Sets the task status and task state to failure upon the receipt of a negack.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="communicationEventArgs">Not used.</param>
        protected void ProcessNegackAsTaskFailure(object sender, CommunicationEventArgs communicationEventArgs)
        {
            Info.Status = TaskStatus.Failed;
            InternalTaskState = ADRTaskState.NegackReceived;
        }

        /// <summary>
        /// A bad message of one of the listed types triggers a resend instead of waiting for
        /// timeout. Type names are compared case-sensitively.
        /// </summary>
        protected void RetryBadMessagesOfType(params string[] messageType)
        {
            // Calling this again replaces the stored handler without detaching the earlier one.
            _badMessageEventHandler = (s,e) =>
            {
                Logger.DebugFormat("Saw bad message of type {0}", e.MessageType);
                if (messageType.Any(element => string.Equals(e.MessageType, element, StringComparison.Ordinal)))
                {
                    InternalTaskState = ADRTaskState.NoResponseRetryPending;
                }
            };

            Listener.OnBadMessage += _badMessageEventHandler;
        }

        protected void RemoveMessageHandling()
        {
            if (_badMessageEventHandler != null)
            {
                Listener.OnBadMessage -= _badMessageEventHandler;
            }

            _badMessageEventHandler = null;
        }
    }
}
