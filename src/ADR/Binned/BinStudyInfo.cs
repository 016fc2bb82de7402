namespace Tormera.Devices.DataCollection.ADR.Binned
{
    /// <summary>
    /// One study of a binned data file: its three headings and its flow mapping.
    /// </summary>
    public class BinStudyInfo
    {
        public BinHeadingInfo[] Headings { get; set; } = { new BinHeadingInfo(), new BinHeadingInfo(), new BinHeadingInfo() };

        public byte[] FlowMapping { get; set; } = new byte[0];
    }
}
