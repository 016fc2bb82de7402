/*
 * StartMonitoring connects the shared listener's unprocessed data to a two-stage chain and starts
 * the listener. StopMonitoring tells the device to stop its monitors, stops the listener and
 * removes those same subscriptions. The two event callbacks are not stored here but forwarded to
 * the inner listeners, so they can be set before or after starting. MonitorVehiclesOnArray and
 * MonitorEventsOnArray send their commands directly, without checking whether monitoring is
 * active.
 */
using System;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Sabre
{
    /// <summary>
    /// Live monitoring of a Sabre: its sensor lines, which SabreSensorEventListener reads, and its
    /// vehicle records. Data the listener cannot decode goes to the sensor listener first, and what
    /// that one cannot use to the vehicle listener.
    /// </summary>
    internal class SabreVehicleMonitorTask : AdrTaskBase, IVehicleMonitor
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(SabreVehicleMonitorTask));
        private readonly SabreSensorEventListener _sensorListener = new SabreSensorEventListener();
        private readonly AdrVehicleEventListener _vehicleListener;
        /// <summary>
        /// Guards StopMonitoring, so a stop without a start sends no commands and does not fire
        /// MonitorOff.
        /// </summary>
        private bool _monitoringActive;

        public SabreVehicleMonitorTask(IAdrListener listener, IAdrSend sendUsing, VehicleMonitorFilter vehicleMonitorFilter)
            : base(listener, sendUsing)
        {
            _vehicleListener = new AdrVehicleEventListener(vehicleMonitorFilter);
        }

        public Action<ISensorEventInfo> OnSensorEvent
        {
            get { return _sensorListener.OnSensorEvent; }
            set { _sensorListener.OnSensorEvent = value; }
        }

        public Action<IVehicleEventInfo> OnVehicleEvent
        {
            get { return _vehicleListener.OnVehicleEvent; }
            set { _vehicleListener.OnVehicleEvent = value; }
        }

        public Action MonitorOff { get; set; }

        public Action MonitorOn { get; set; }

        protected override ILog Logger => _logger;

        public void StartMonitoring()
        {
            // StopMonitoring removes exactly these three subscriptions, so a start after a stop
            // does not attach a handler twice.
            Listener.UnprocessedData += PassToSensorListener;
            _sensorListener.UnprocessedData += PassToVehicleListener;
            Listener.OnMonitorResponse += RaiseMonitorOn;
            Listener.Start(this);
            _monitoringActive = true;
        }

        public void StopMonitoring()
        {
            if (!_monitoringActive) return;
            // The monitors are turned off on the device before the listener stops and the handlers
            // are removed.
            Send.SendMonitorsCommand(MonitorGroup.Arrays, 255, MonitorEventType.PerVehicleRecords, false);
            Send.SendMonitorsCommand(MonitorGroup.Sensors, 255, MonitorEventType.Filtered, false);
            Listener.Stop(this);
            Listener.UnprocessedData -= PassToSensorListener;
            _sensorListener.UnprocessedData -= PassToVehicleListener;
            Listener.OnMonitorResponse -= RaiseMonitorOn;
            _monitoringActive = false;
            // MonitorOff runs only after the flag is cleared, so a handler that calls
            // StartMonitoring again finds a stopped task.
            MonitorOff?.Invoke();
        }

        public void MonitorVehiclesOnArray(int array, bool enable)
        {
            // Convert.ToByte throws OverflowException for an array number outside 0 to 255, before
            // any command is sent.
            Send.SendMonitorsCommand(MonitorGroup.Arrays, Convert.ToByte(array), MonitorEventType.PerVehicleRecords, enable);
        }

        public void MonitorEventsOnArray(int array, bool enable)
        {
            Send.SendMonitorsCommand(MonitorGroup.Arrays, Convert.ToByte(array), MonitorEventType.Filtered, enable);
        }

        private void RaiseMonitorOn(object sender, CommunicationEventArgs e)
        {
            // Runs on every monitor response the listener reports, not only the first one after
            // start.
            MonitorOn?.Invoke();
        }

        private void PassToSensorListener(object sender, EventArgs<byte[]> e)
        {
            _sensorListener.ProcessData(e.Value);
        }

        private void PassToVehicleListener(object sender, EventArgs<byte[]> e)
        {
            _vehicleListener.ProcessData(e.Value);
        }
    }
}
