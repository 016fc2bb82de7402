namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The setup of an ADR recorder, as kept with the device's settings.
    /// </summary>
    public interface IAdrSetupFile
    {
        SiteSettings SiteDetails { get; }
        ArraySettings ArraySettings { get; }
        RecorderSettings RecorderData { get; }
        BinnedDataSettings BinnedData { get; }
        void CreateIfNotPresent(SetupFileBaseIdentifier key);
    }
}
