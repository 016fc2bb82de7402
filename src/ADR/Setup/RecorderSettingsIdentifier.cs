namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The objects under the recorder settings. The clock is 0, before the first key of the
    /// configuration walk, so a configuration never carries it; the analog port values are
    /// skipped by the walk.
    /// </summary>
    public enum RecorderSettingsIdentifier
    {
        /// <summary>The recorder clock, a 7-byte time.</summary>
        TimeSite = 0,
        CalendarClockSettings = TimeSite,
        EventRecordTimeout = 1,
        VehicleMonitorFilters = 2,
        AnalogLowPortValue1 = 3,
        AnalogHighPortValue1 = 4,
        AnalogScalingFactor1 = 5,
    }
}
