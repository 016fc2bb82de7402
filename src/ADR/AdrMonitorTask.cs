/*
 * Sends one monitors command, made from the group, target, event types and enable flag given to
 * the constructor, and waits for the device to acknowledge or reject it, making up to
 * MessageRetries extra tries. While InternalTrigger runs, two listener handlers are attached. They
 * set InternalTaskState and pass the outcome to OnMonitorResponse subscribers, and the retry loop
 * checks that state after each try. When the loop ends, the final state becomes the task status:
 * Success for an acknowledgement and Fail for everything else.
 */
using System;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
	public class AdrMonitorTask : AdrTaskBase
	{
        private readonly ILog _logger = LogManager.GetLogger(typeof (AdrMonitorTask));

		public event MonitorCommandEventHandler OnMonitorResponse;

		/// <summary>
		/// The task starts in the Initializing state. InitResource runs last so that it sees the
		/// Info passed in.
		/// </summary>
		public AdrMonitorTask(MonitorGroup group, byte whoToMonitor, MonitorEventType events, bool enable, Tormera.Common.TaskInfo info, IAdrListener listener, IAdrSend sendUsing)
			: base(listener, sendUsing)
		{
			GroupToMonitor = group;
			WhoToMonitor = whoToMonitor;
			EventsToMonitor = events;
			EnableMonitors = enable;
			InternalTaskState = ADRTaskState.Initializing;
			Info = info;

			InitResource();
		}

		protected void InitResource()
		{
			// With no TaskInfo there is nothing to label, so the name and description are left
			// unset.
			if (Info == null) return;
			Info.UseDefaultStatusText = true;
            Info.Name = Common.Resource.MONITOR_NAME;
            Info.Description = Common.Resource.MONITOR_DESCRIPTION;
		}

		public MonitorGroup GroupToMonitor { get; set; }

		public byte WhoToMonitor { get; set; }

		public MonitorEventType EventsToMonitor { get; set; }

		public bool EnableMonitors { get; set; }

		protected override ILog Logger
		{
			get { return _logger; }
		}

		protected override void InternalTrigger(object commandParameters)
		{
			VerifyRequiredProperties();
			long start = Environment.TickCount;
			// Handlers are attached before the first send, so a reply that comes back during the
			// first wait still reaches this task.
			Listener.OnMonitorResponse += m_oListener_OnMonitorResponse;
			Listener.OnNegack += m_oListener_OnNegack;

			RetryBadMessagesOfType(new[] {"M"});

			int iRetryCount = 1;
			// Worked example: with MessageRetries = 2 there are 3 tries, and the increment is 100
			// / 3 = 33. Progress then reads 33, 66 and 99 before it is forced to 100 after the
			// loop.
			int iTotalTries = MessageRetries + 1;
			var messageProgressIncrement = (byte)(100 / iTotalTries);

			InternalTaskState = ADRTaskState.WaitingForResponse;
			Info.Status = TaskStatus.Running;
			while (WaitingForResponse() && (iRetryCount <= iTotalTries))
			{
				if (iRetryCount > 1)
                    RaiseMessageRetryEvent(this, iRetryCount - 1);
				Info.ProgressPercent += messageProgressIncrement;
				SendMessageWaitForReplyWithTimeout();
				iRetryCount++;
			}
			
			Info.ProgressPercent = 100;

			switch(InternalTaskState)
			{
				case ADRTaskState.ResponseReceived:
					Info.Status = TaskStatus.Success;
					break;
				// A state still waiting, or waiting for a retry after the last timeout, means every
				// try timed out, so it is reported and stored as NoResponse.
				case ADRTaskState.WaitingForResponse:
				case ADRTaskState.NoResponseRetryPending:
				case ADRTaskState.NoResponse:
					Info.Status = TaskStatus.Fail;
					MonitorCommandEventHandler handler = OnMonitorResponse;
					if (handler != null) handler(this, ResponseState.NoResponse);
					InternalTaskState = ADRTaskState.NoResponse;
					break;
				default:
					Info.Status = TaskStatus.Fail;
					break;
			}
			// A task run under a parent leaves Done unset, so the parent decides when the whole
			// operation is finished.
			if (ParentProtocolTask == null)
			{
				Info.Done = true;
			}
			long stop = Environment.TickCount;
			long duration = stop - start;
			_logger.DebugFormat("AdrMonitorTask.InternalTrigger took {0} milliseconds.", duration);
			// Detaching here stops later acks or negacks from the shared listener from changing
			// this task's state.
			Listener.OnMonitorResponse -= m_oListener_OnMonitorResponse;
			Listener.OnNegack -= m_oListener_OnNegack;
			RemoveMessageHandling();
		}

		protected override void PerformSend()
		{
			Send.SendMonitorsCommand(GroupToMonitor, WhoToMonitor, EventsToMonitor, EnableMonitors);
		}

		private void m_oListener_OnMonitorResponse(object sender, CommunicationEventArgs e)
		{
			MonitorCommandEventHandler handler = OnMonitorResponse;
			if (handler != null) handler(this, ResponseState.Ack);
			InternalTaskState = ADRTaskState.ResponseReceived;
		}

		/// <summary>
		/// A negack goes to the default branch of the switch and so fails the task. It does not
		/// raise a NoResponse notification.
		/// </summary>
		private void m_oListener_OnNegack(object sender, CommunicationEventArgs e)
		{
			MonitorCommandEventHandler handler = OnMonitorResponse;
			if (handler != null) handler(this, ResponseState.Negack);
			InternalTaskState = ADRTaskState.NegackReceived;
		}
	}
}
