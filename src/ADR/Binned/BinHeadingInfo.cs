namespace Tormera.Devices.DataCollection.ADR.Binned
{
    /// <summary>
    /// One heading of a binned study: its type and bin limits.
    /// </summary>
    public class BinHeadingInfo
    {
        public byte Type { get; set; }

        public ushort[] Limits { get; set; } = new ushort[0];
    }
}
