namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The flow mapping of a binned study, as the bytes of the recorded file.
    /// </summary>
    public class FlowMappingDetails : RawObjectBlock
    {
        public FlowMappingDetails()
        {
        }

        public FlowMappingDetails(byte[] mapping)
        {
            Data = (byte[]) mapping.Clone();
        }
    }
}
