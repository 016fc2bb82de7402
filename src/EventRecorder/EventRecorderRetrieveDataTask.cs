/*
 * Pages sensor events out of an event recorder. The first request, or any request after a desync,
 * uses GetFirst from the tracked offset, and later requests use GetNext. Each reply's offset is
 * checked against the expected one. A match raises EventRecorderEventsRetrieved and advances the
 * offset, while a mismatch forces a fresh GetFirst. A reply with zero events ends the task as
 * succeeded.
 */
using System.Threading;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;

namespace Tormera.Devices.DataCollection.EventRecorder
{
    class EventRecorderRetrieveDataTask : AdrTaskBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(EventRecorderRetrieveDataTask));
        private readonly CancellationToken cancellationToken;
        private bool firstBlockRequest = true;
        private int offset;

        public event System.EventHandler<SensorEventArguments> EventRecorderEventsRetrieved;

        public EventRecorderRetrieveDataTask(IAdrListener listener, IAdrSend sendUsing,
            CancellationTokenSource cancel = null)
            : base(listener, sendUsing)
        {
            // With no source, the default token is used, which never reports cancellation.
            cancellationToken = (cancel == null ? default(CancellationToken) : cancel.Token);
        }

        private void ProcessEvents(object sender, SensorEventArguments e)
        {
            InternalTaskState = ADRTaskState.ResponseReceived;

            firstBlockRequest = false;
            // For example, with offset 0, a reply at offset 0 holding 10 events moves the offset
            // to 10, and the next send is GetNext. A later reply holding 0 events ends the task.
            if (e.Offset != offset)
            {
                _logger.DebugFormat("Offset in message returned ({0}) does not match expected offset ({1})", e.Offset, offset);
                // A mismatched block is dropped, not raised, and the next PerformSend asks again
                // from the last good offset with GetFirst.
                firstBlockRequest = true;
            }
            else
            {
                EventRecorderEventsRetrieved.Raise(this, e);

                if (e.Count > 0)
                {
                    offset += e.Count;
                }
                else
                {
                    Info.Status = TaskStatus.Succeeded;
                }
            }
        }

        protected override ILog Logger => _logger;

        protected override void PerformSend()
        {
            if (firstBlockRequest)
            {
                Send.SendEventRecorderGetFirst(EventRecorderQueue.SensorEvents, offset, int.MaxValue, 256);
            }
            else
            {
                Send.SendEventRecorderGetNext(EventRecorderQueue.SensorEvents);
            }
        }

        protected override void InternalTrigger(object commandParameters)
        {
            Listener.EventRecorderEventsRetrieved += ProcessEvents;
            try
            {
                SendMessageWithRetries();
                // Keeps requesting blocks until ProcessEvents changes the status or cancellation
                // is requested.
                while (Info.Status == TaskStatus.InProgress &&
                       !cancellationToken.IsCancellationRequested)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _logger.Debug("User requested task cancellation.");
                        RequestAbort();
                    }
                    else
                    {
                        SendMessageWithRetries();
                    }
                }
            }
            finally
            {
                // Unsubscribing in finally keeps this handler off the shared listener after the
                // task ends or throws.
                Listener.EventRecorderEventsRetrieved -= ProcessEvents;
            }
        }
    }
}
