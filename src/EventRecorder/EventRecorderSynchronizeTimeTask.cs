/*
 * Sets an event recorder's clock to local UTC time while allowing for link delay. It first times a
 * clock read to measure the round trip. It then sends the current time plus half that round trip
 * through a set-then-get exchange. Finally it compares the stored time object with local time
 * after the exchange. SynchronizationResult becomes TimeAdjustmentAccepted only when the exchange
 * succeeds and the difference is at most 1.05 seconds; otherwise it is left unchanged.
 */
using System;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.EventRecorder
{
    public class EventRecorderSynchronizeTimeTask : AdrTaskBase, ISynchronizeTimeTask
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(EventRecorderSynchronizeTimeTask));

        readonly AdrTimeObject _myTime = new AdrTimeObject();
        readonly IAdrObject _settingObject;
        private readonly IDateTimeProvider _dateTime;
        private const double MaximumTimeDifferenceAfterChange = 1.05;

        public EventRecorderSynchronizeTimeTask(IAdrListener listener, IAdrSend sendUsing, IDateTimeProvider dateTimeProvider)
            : base(listener, sendUsing)
        {
            _dateTime = dateTimeProvider;
            _settingObject = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.Setup,
                new AdrObjectId<RecorderSettingsIdentifier>(RecorderSettingsIdentifier.CalendarClockSettings, _myTime));
        }

        public TimeSynchronizationResult SynchronizationResult { get; set; }

        protected override void InternalTrigger(object commandParameters)
        {
            var startTime = _dateTime.UtcNow;
            // Get time from the device.
            var getTimeTask = new EventRecorderGetTimeTask(Listener, Send) { Info = Info };
            getTimeTask.Execute(this);

            var endTime = _dateTime.UtcNow;
            if(Info.Status == TaskStatus.Failed)
                return;
            
            var roundTrip = endTime - startTime;

            // Set our time, including half time to get setting.
            var adrSetThenGetObject = new AdrSetThenGetObject(Listener, Send)
            {
                Info = Info,
                Setting = _settingObject
            };
            // For example, if the read took 400 ms, the clock is set to now plus 200 ms, to cover
            // the delay before the device applies it.
            _myTime.Time = _dateTime.UtcNow.Add(TimeSpan.FromTicks(roundTrip.Ticks / 2));

            adrSetThenGetObject.Execute(this);
            var timeSet = _dateTime.UtcNow;

            if (Info.Status == TaskStatus.Succeeded)
            {
                // For example, a stored time of 12:00:00.3 against a local time of 12:00:01.0
                // gives -0.7 s, which is within the limit and accepted.
                var discrepancy  = _myTime.Time.Subtract(timeSet);
                if (Math.Abs(discrepancy.TotalSeconds) <= MaximumTimeDifferenceAfterChange)
                {
                    SynchronizationResult = TimeSynchronizationResult.TimeAdjustmentAccepted;
                }
                else
                {
                    // The format fills {1} with the limit and {0} with the measured difference.
                    _logger.DebugFormat("Time difference (in seconds) after time adjustment exceeds maximum difference of {1}: {0}", discrepancy.TotalSeconds, MaximumTimeDifferenceAfterChange);
                }
            }

        }
        
        protected override ILog Logger => _logger;
    }
}
