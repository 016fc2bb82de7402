/*
 * Task that asks an event recorder for its memory state, its active sensor count and its progress.
 * It uses the same pattern as the other recorder requests: it subscribes to the state response and
 * to negative acknowledgements, sends, waits with a timeout, and unsubscribes in finally. The
 * three properties keep their defaults unless a response arrives.
 */
using System;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.EventRecorder
{
    class EventRecorderGetStateTask : AdrTaskBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(EventRecorderGetStateTask));

        public EventRecorderGetStateTask(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
        }

        protected override void InternalTrigger(object commandParameters)
        {
            Listener.EventRecorderStateResponse += HandleResponse;
            Listener.OnNegack += ProcessNegackAsTaskFailure;
            try
            {
                SendMessageWaitForReplyWithTimeout();
            }
            finally
            {
                Listener.OnNegack -= ProcessNegackAsTaskFailure;
                Listener.EventRecorderStateResponse -= HandleResponse;
            }
        }

        public EventRecorderMemoryState State { get; private set; }
        
        public int ActiveSensors { get; private set; }
        
        /// <summary>
        /// Nullable, and copied as given by the event, so a response without progress leaves it
        /// null.
        /// </summary>
        public double? Progress { get; private set; }

        protected override void PerformSend()
        {
            Send.SendEventRecorderStateRequest();
        }

        /// <summary>
        /// Copies all three values before marking success, so a reader that sees Succeeded also
        /// sees the state that goes with it.
        /// </summary>
        private void HandleResponse(object sender, EventRecorderStateEventArgs e)
        {
            State = e.State;
            ActiveSensors = e.ActiveSensors;
            Progress = e.Progress;
            Info.Status = TaskStatus.Succeeded;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }

        protected override ILog Logger => _logger;
    }
}
