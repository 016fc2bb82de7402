namespace Tormera.Devices.DataCollection.ADR.CommonHeader
{
    /// <summary>
    /// The header every ADR data file starts with: the recorder's firmware version, the site and
    /// station ids and the arrays recorded.
    /// </summary>
    public class BaseFileHeader
    {
        public string FirmwareVersion { get; set; }

        public string SiteID { get; set; }

        public string StationID { get; set; }

        public BasicArrayInfo BasicArrayInfo { get; set; } = new BasicArrayInfo();
    }
}
