/*
 * Holds the numeric id of one sensor event; only this assembly can construct it.
 */
namespace Tormera.Devices.DataCollection.EventRecorder
{
    public class EventRecorderSensorEventInfo
    {
        internal EventRecorderSensorEventInfo(int eventId)
        {
            EventId = eventId;
        }

        public int EventId { get; private set; }           
    }
}
