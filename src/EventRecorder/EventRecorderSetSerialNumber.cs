/*
 * Task that sends a new serial number to an event recorder and waits for the reply. SerialNumber
 * must be set before the task is triggered, because PerformSend sends it. The reply then
 * overwrites it with the value the device reports, so afterwards it shows what the device
 * accepted. Both handlers are removed in finally.
 */
using System;
using log4net;
using Tormera.Common;
using Tormera.Common.Extensions;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.EventRecorder
{
    public class EventRecorderSetSerialNumber : AdrTaskBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(EventRecorderSetSerialNumber));

        public EventRecorderSetSerialNumber(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
        }

        protected override void InternalTrigger(object commandParameters)
        {
            Listener.EventRecorderSerialNumberResponse += SetSerialNumber;
            Listener.OnNegack += ProcessNegackAsTaskFailure;
            try
            {
                SendMessageWaitForReplyWithTimeout();
            }
            finally
            {
                Listener.OnNegack -= ProcessNegackAsTaskFailure;
                Listener.EventRecorderSerialNumberResponse -= SetSerialNumber;
            }
        }

        protected override void PerformSend()
        {
            Send.SendEventRecorderSetSerialRequest(SerialNumber);
        }

        protected override ILog Logger => _logger;

        /// <summary>
        /// This is the input before the run and the device-reported value after a successful run.
        /// </summary>
        public uint SerialNumber { get; set; }

        private void SetSerialNumber(object sender, EventArgs<uint> e)
        {
            SerialNumber = e.Value;
            Info.Status = TaskStatus.Succeeded;
            InternalTaskState = ADRTaskState.ResponseReceived;
        }
    }
}
