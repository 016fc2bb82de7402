/*
 * Task that asks an event recorder for its serial number and waits for the reply. InternalTrigger
 * attaches the response and negative-acknowledgement handlers to the shared listener and sends the
 * request via PerformSend, waiting with a timeout. It then detaches both handlers in a finally
 * block, so they never stay attached after the task, even when sending throws.
 */
using System;
using log4net;
using Tormera.Common;
using Tormera.Common.Extensions;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.EventRecorder
{
    public class EventRecorderGetSerialNumber : AdrTaskBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(EventRecorderGetSerialNumber));

        public EventRecorderGetSerialNumber(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
        }

        protected override void InternalTrigger(object commandParameters)
        {
            Listener.EventRecorderSerialNumberResponse += HandleSerialNumberResponse;
            Listener.OnNegack += ProcessNegackAsTaskFailure;
            try
            {
                SendMessageWaitForReplyWithTimeout();
            }
            finally
            {
                Listener.EventRecorderSerialNumberResponse -= HandleSerialNumberResponse;
                Listener.OnNegack -= ProcessNegackAsTaskFailure;
            }
        }

        protected override void PerformSend()
        {
            Send.SendEventRecorderSerialRequest();
        }

        protected override ILog Logger => _logger;

        public uint SerialNumber { get; private set; }

        /// <summary>
        /// Stores the reported number, marks the task as succeeded, and sets the state that tells
        /// the base class's wait a reply has arrived.
        /// </summary>
        private void HandleSerialNumberResponse(object sender, EventArgs<uint> e)
        {
            SerialNumber = e.Value;
            Info.Status = TaskStatus.Succeeded;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }
    }
}
