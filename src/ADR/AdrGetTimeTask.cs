using System;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Reads the recorder's clock, the time object of its recorder settings.
    /// </summary>
    public class AdrGetTimeTask : AdrGetObjectTask, IGetTimeTask
    {
        private readonly AdrTimeObject _deviceTime = new AdrTimeObject();

        public AdrGetTimeTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
            Setting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.RecorderSettings,
                new AdrObjectId<RecorderSettingsIdentifier>(RecorderSettingsIdentifier.TimeSite, _deviceTime));
        }

        /// <summary>
        /// DateTime.MinValue until the clock has been read.
        /// </summary>
        public DateTime Time => _deviceTime.Time;
    }
}
