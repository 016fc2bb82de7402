/*
 * Reads the event recorder's clock using the generic get-object task. The requested object is the
 * calendar clock setting under Setup, and its AdrTimeObject is the one Time reads from.
 */
using System;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.EventRecorder
{
    public class EventRecorderGetTimeTask : AdrGetObjectTask, IGetTimeTask
    {
        private readonly AdrTimeObject _deviceTime = new AdrTimeObject();

        public EventRecorderGetTimeTask(IAdrListener listener, IAdrSend sendUsing)
            : base(listener, sendUsing)
        {
            Setting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.Setup, new AdrObjectId<RecorderSettingsIdentifier>(RecorderSettingsIdentifier.CalendarClockSettings, _deviceTime));
        }

        /// <summary>
        /// Reads the nested time object, so it is only meaningful after the task has run.
        /// </summary>
        public DateTime Time => _deviceTime.Time;
    }
}
