/*
 * One sensor change: which sensor changed, whether it turned on, and the text as received.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public interface ISensorEventInfo
    {
        int Sensor { get; }
        bool SensorOn { get; }
        string AsReceived { get; set; }
    }
}
