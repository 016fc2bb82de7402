/*
 * A fitted sensor board, described by its id, its board type and the slot it occupies.
 */
using Tormera.Data.Binary;

namespace Tormera.Devices.DataCollection.ADR
{
    public interface ISensorBoard
    {
        int Id { get; set; }
        ADRSensorBoardType BoardType { get; set; }
        int Slot { get; set; }
    }
}
