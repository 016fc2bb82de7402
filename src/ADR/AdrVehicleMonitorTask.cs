using System;
using Tormera.Devices.DataCollection.Common;
using Tormera.Protocol;
using Tormera.Common;
using log4net;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Creates a Tormera.Devices.DataCollection.ADR.IVehicleMonitor instance via the Tormera.Devices.DataCollection.ADR.VehicleMonitorTaskFactory.
    /// </summary>
    [VehicleMonitorTaskFactory]
    class AdrVehicleMonitorTask : AdrTaskBase, IVehicleMonitor
    {
        /// <summary>
        /// Vehicle lines reach this listener only after the sensor listener has declined them.
        /// </summary>
        private readonly AdrVehicleEventListener _vehicleListener;
        private readonly AdrSensorEventListener _sensorListener = new AdrSensorEventListener();
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrVehicleMonitorTask));
        private Boolean _monitoringActive = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdrVehicleMonitorTask"/> class.
        /// </summary>
        /// <param name="listener">The listener.</param>
        /// <param name="sendUsing">The send using.</param>
        public AdrVehicleMonitorTask(IAdrListener listener, IAdrSend sendUsing, Setup.VehicleMonitorFilter vehicleMonitorFilter) :
            base(listener, sendUsing)
        {
            _vehicleListener = new AdrVehicleEventListener(vehicleMonitorFilter);
        }

        #region IVehicleMonitor

        /// <summary>
        /// Sets an Action to be called when a sensor on/off event is received.
        /// </summary>
        public Action<ISensorEventInfo> OnSensorEvent
        {
            get { return _sensorListener.OnSensorEvent; }
            set { _sensorListener.OnSensorEvent = value; }
        }

        /// <summary>
        /// Sets an Action to be called when a vehicle event is received.
        /// </summary>
        public Action<IVehicleEventInfo> OnVehicleEvent
        {
            get { return _vehicleListener.OnVehicleEvent; }
            set { _vehicleListener.OnVehicleEvent = value; }
        }

        /// <summary>
        /// Sets an Action to be called when autonomous monitoring of the device is turned off.  This is done to switch the internal
        /// monitoring mode into vehicle event mode, for example.
        /// </summary>
        public Action MonitorOff { get; set; }

        /// <summary>
        /// Sets an Action to be called when autonomous monitoring of the device is turned back on.
        /// </summary>
        /// <value>On.</value>
        public Action MonitorOn { get; set; }

        #endregion

        #region AdrTaskBase

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        protected override ILog Logger
        {
            get { return _logger; }
        }

        #endregion

        /// <summary>
        /// Starts monitoring the survey device.
        /// </summary>
        public void StartMonitoring()
        {
            // Raw data goes first to the sensor listener. Whatever that listener cannot use is
            // then given to the vehicle listener.
            if (Listener != null)
            {
                Listener.UnprocessedData += PassUnprocessedToSensorListener;
                _sensorListener.UnprocessedData += PassUnprocessedFromSensorListenerToVehicleListener;
                Listener.OnMonitorResponse += TurnOnIfNeeded;
                Listener.OnVirtualKeyResponse += TurnOffIfNeeded;
                // Subscriptions are in place before Start, so that no early data or response is
                // missed.
                RetryBadMessagesOfType("M");
            }
            if (Listener != null) Listener.Start(this);
            _monitoringActive = true;
        }

        private void TurnOffIfNeeded(object sender, CommunicationEventArgs e)
        {
            if (MonitorOff != null) MonitorOff();
        }

        private void TurnOnIfNeeded(object sender, CommunicationEventArgs e)
        {
            if (MonitorOn != null) MonitorOn();
        }

        /// <summary>
        /// Stops monitoring the survey device.
        /// </summary>
        public void StopMonitoring()
        {
            // Does nothing unless StartMonitoring ran. The flag is cleared, so a second stop does
            // nothing.
            if (_monitoringActive)
            {
                try
                {
                    // 255 addresses every array, or every sensor, in one command.
                    Send.SendMonitorsCommand(MonitorGroup.Arrays, 255, MonitorEventType.PerVehicleRecords, false);
                    Send.SendMonitorsCommand(MonitorGroup.Sensors, 255, MonitorEventType.Filtered, false);
                }
                catch(InvalidOperationException ex)
                {
                    // The channel may already be closed. Ignoring this still lets the handlers be
                    // detached below.
                    _logger.Debug("InvalidOperationException while stopping monitoring ignored. It is possible that the communication channel was closed unexpectedly.", ex);
                }

                if (Listener != null)
                {
                    Listener.Stop(this);
                    Listener.UnprocessedData -= PassUnprocessedToSensorListener;
                    _sensorListener.UnprocessedData -= PassUnprocessedFromSensorListenerToVehicleListener;
                    Listener.OnMonitorResponse -= TurnOnIfNeeded;
                    Listener.OnVirtualKeyResponse -= TurnOffIfNeeded;
                }

                _monitoringActive = false;
            }
        }

        private void PassUnprocessedFromSensorListenerToVehicleListener(Object sender, EventArgs<Byte[]> e)
        {
            _vehicleListener.ProcessData(e.Value);
        }

        private void PassUnprocessedToSensorListener(Object sender, EventArgs<Byte[]> e)
        {
            _sensorListener.ProcessData(e.Value);
        }

        public void MonitorVehiclesOnArray(int array, bool enable)
        {
            // Convert.ToByte throws OverflowException for array numbers outside 0-255.
            Send.SendMonitorsCommand(MonitorGroup.Arrays, Convert.ToByte(array), MonitorEventType.PerVehicleRecords, enable);
        }

        public void MonitorEventsOnArray(int array, bool enable)
        {
            Send.SendMonitorsCommand(MonitorGroup.Arrays, Convert.ToByte(array), MonitorEventType.Filtered, enable);
        }
    }
}
