using System;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Base of the tasks that move a file in many request and reply exchanges, each resent on
    /// timeout up to MessageRetries times.
    /// </summary>
    public abstract class AdrTransferTaskBase : AdrTaskBase
    {
        private Action _send;

        protected AdrTransferTaskBase(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
        }

        /// <summary>
        /// Sends through send and waits for a reply handler to end the wait. True once a reply
        /// was taken; false after a refusal, an abort or the last timeout.
        /// </summary>
        protected bool Exchange(Action send)
        {
            _send = send;
            for (var attempt = 1; attempt <= MessageRetries + 1 && !AbortRequested; attempt++)
            {
                if (attempt > 1)
                {
                    RaiseMessageRetryEvent(this, attempt - 1);
                }

                SendMessageWaitForReplyWithTimeout();
                if (InternalTaskState != ADRTaskState.NoResponseRetryPending) break;
            }

            return InternalTaskState == ADRTaskState.ResponseReceived;
        }

        protected override void PerformSend()
        {
            _send();
        }
    }
}
