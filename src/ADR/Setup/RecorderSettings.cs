namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The recorder settings. The clock is not kept when they are read, so writing them back
    /// never sets a stale time.
    /// </summary>
    public class RecorderSettings : SetupObjectCollection<RecorderSettingsIdentifier>
    {
        public VehicleMonitorFilter VehicleMonitorFilters => (VehicleMonitorFilter) this[RecorderSettingsIdentifier.VehicleMonitorFilters];

        protected override IAdrObjectBlock CreateObject(RecorderSettingsIdentifier key)
        {
            return key == RecorderSettingsIdentifier.VehicleMonitorFilters ? new VehicleMonitorFilter() : base.CreateObject(key);
        }

        protected override bool Keeps(RecorderSettingsIdentifier key)
        {
            return key != RecorderSettingsIdentifier.CalendarClockSettings;
        }
    }
}
