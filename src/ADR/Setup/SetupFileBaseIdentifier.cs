namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The top-level objects of a recorder setup; each value is the object's one-byte wire id.
    /// </summary>
    public enum SetupFileBaseIdentifier
    {
        None = 0,
        SiteSettings = 1,
        SiteDetails = SiteSettings,
        ArraySettings = 2,
        TriggerSettings = 3,
        TimeChange = 4,
        ScheduledTimeChange = TimeChange,
        RecorderSettings = 5,
        Setup = RecorderSettings,
        RemoteSettings = 6,
        BinnedData = 7,
        /// <summary>The recorder's identifier and firmware version string.</summary>
        FirmwareVersion = 10,
        AdrSetup = FirmwareVersion,
        BaseFileIdentifier = FirmwareVersion,
    }
}
