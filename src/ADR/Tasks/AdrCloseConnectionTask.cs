/*
 * Runs the close-connection exchange for a device link. It subscribes to the listener's close and
 * negative-acknowledge events, sets up retrying of bad "C" messages, and sends the close request
 * through the base class retry loop. Each outcome is written to InternalTaskState, which the base
 * class reads. Handlers and message handling are always removed afterwards.
 */
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR.Tasks
{
    /// <summary>
    /// This class manages the process of closing the connection.
    /// </summary>
    internal class AdrCloseConnectionTask : AdrTaskBase, ICloseConnectionTask
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrCloseConnectionTask));
        public AdrCloseConnectionTask(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
        }

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            try
            {
                // Handlers are attached before anything is sent, so a close reply or negack that
                // arrives during the send is not missed.
                Listener.OnCommunicationsClosed += m_oListener_OnCommunicationsClosed;
                Listener.OnNegack += m_oListener_OnNegack;
                RetryBadMessagesOfType("C");
                SendMessageWithRetries();
            }
            finally
            {
                // This runs in finally, even if sending throws, so the shared listener does not
                // keep calling into a finished task.
                Listener.OnNegack -= m_oListener_OnNegack;
                Listener.OnCommunicationsClosed -= m_oListener_OnCommunicationsClosed;
                RemoveMessageHandling();
            }
        }

        private void m_oListener_OnCommunicationsClosed(object sender, System.EventArgs e)
        {
            // A close notification is the success path: the task status and the internal state are
            // both set here.
            Info.Status = TaskStatus.Success;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }
        private void m_oListener_OnNegack(object sender, CommunicationEventArgs e)
        {
            InternalTaskState = ADRTaskState.NegackReceived;
        }

        protected override void PerformSend()
        {
            // Only a failed CloseComms call sets NoResponse; after a successful send the state is
            // left for the event handlers to set.
            if (!Send.CloseComms())
                InternalTaskState = ADRTaskState.NoResponse;
        }

        public bool ForceClose { get; set; }

        protected override ILog Logger
        {
            get { return _logger; }
        }
    }
}
