/*
 * Connects a device's screen and keyboard to subscribers. StartMonitoring attaches handlers for
 * the listener's line, screen-off, cursor-position and cursor-type events and then starts the
 * listener. Each handler passes the listener's sender and arguments on to the matching event of
 * this task. StopMonitoring stops the listener first and then detaches the handlers. Keys go out
 * as single virtual-key bytes, and triggering the task sends Enter.
 */
using System;
using log4net;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
	internal class AdrScreenAndKeyboardTask : AdrTaskBase, IScreenAndKeyboardTask
	{
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrScreenAndKeyboardTask));
        public event EventHandler<AdrUILineEventArgs> LineUpdated;
		public event EventHandler<CommunicationEventArgs> OnUiOff;
		public event EventHandler<CursorPositionEventArgs> CursorPositionChanged;
		public event EventHandler<CursorTypeEventArgs> CursorTypeChanged;

		public void SendKey(char expectedCharacter)
		{
			// Convert.ToByte throws an OverflowException for characters above 255, so only
			// single-byte characters can be sent.
			Send.SendVirtualKey(Convert.ToByte(expectedCharacter));
		}

		public AdrScreenAndKeyboardTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing){}

		/// <summary>
		/// With no listener nothing happens. Calling this twice attaches every handler twice, so
		/// each event would then be raised twice.
		/// </summary>
		public void StartMonitoring()
		{
			if (Listener != null)
			{
				Listener.OnUILine += RaiseLineUpdate;
				Listener.OnUIOff += RaiseUiOff;
				Listener.OnUICursorPosition += RaiseCursorPositionChanged;
				Listener.OnUICursorType += RaiseCursorTypeChanged;
				Listener.Start(this);
			}
		}

		public void StopMonitoring()
		{
			if (Listener != null)
			{
				// The listener is stopped before the handlers are detached.
				Listener.Stop(this);
				Listener.OnUILine -= RaiseLineUpdate;
				Listener.OnUIOff -= RaiseUiOff;
				Listener.OnUICursorPosition -= RaiseCursorPositionChanged;
				Listener.OnUICursorType -= RaiseCursorTypeChanged;
			}
		}

		private void RaiseLineUpdate(object sender, AdrUILineEventArgs e)
		{
			if(LineUpdated != null)
			{
				LineUpdated(sender, e);
			}
		}

		private void RaiseUiOff(object sender, CommunicationEventArgs e)
		{
			if(OnUiOff != null)
			{
				OnUiOff(sender, e);
			}
		}

		private void RaiseCursorPositionChanged(object sender, AdrUICursorPositionEventArgs e)
		{
			if(CursorPositionChanged != null)
			{
				CursorPositionChanged(sender, e);
			}
		}

		private void RaiseCursorTypeChanged(object sender, AdrUICursorTypeEventArgs e)
		{
			if(CursorTypeChanged != null)
			{
				CursorTypeChanged(sender, e);
			}
		}

		protected override void InternalTrigger(object commandParameters)
		{
			Send.SendVirtualKey(Common.VirtualKey.Enter);
		}

		protected override ILog Logger
		{
			get { return _logger; }
		}
    }

}
