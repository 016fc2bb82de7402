namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The objects under the site settings, walked in this order.
    /// </summary>
    public enum SiteSetting
    {
        SiteId = 1,
        StationNumber = 2,
    }
}
