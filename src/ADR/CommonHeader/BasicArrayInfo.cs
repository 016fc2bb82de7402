using Tormera.Data.Binary;

namespace Tormera.Devices.DataCollection.ADR.CommonHeader
{
    /// <summary>
    /// The type of each array recorded, in array order.
    /// </summary>
    public class BasicArrayInfo
    {
        public ADRSensorArrayType[] Entries { get; set; } = new ADRSensorArrayType[0];
    }
}
