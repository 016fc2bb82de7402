/*
 * Watches live sensor and vehicle events: callers assign the Action callbacks, start monitoring,
 * and then enable monitoring for each array.
 */
using System;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public interface IVehicleMonitor : ITormeraCommand
    {
        void StartMonitoring();
        void StopMonitoring();

        Action MonitorOff { get; set; }
        Action MonitorOn { get; set; }
        Action<ISensorEventInfo> OnSensorEvent { get; set; }
        Action<IVehicleEventInfo> OnVehicleEvent { get; set; }

        /// <summary>
        /// Vehicle records and sensor events are switched on or off separately for each array
        /// number.
        /// </summary>
        void MonitorVehiclesOnArray(int array, bool enable);
        void MonitorEventsOnArray(int array, bool enable);
    }
}
