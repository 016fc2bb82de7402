namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The details under the firmware version object; all names read the one identifier string.
    /// </summary>
    public enum SetupDetail
    {
        Value = 1,
        Version = Value,
        FirmwareVersion = Value,
    }
}
