/*
 * A vehicle event that holds only the text as it was received.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public interface IVehicleEventInfo
    {
        string AsReceived { get; set; }
    }
}
