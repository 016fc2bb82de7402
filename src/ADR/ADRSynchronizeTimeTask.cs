/*
 * Brings a recorder's clock into line with the local clock. It reads the device time while timing
 * the round trip, then writes the local time into the recorder settings and reads it back,
 * reporting TimeAdjustmentAccepted if the two agree. Otherwise it fills an inactive scheduled
 * time-change slot so that the measured offset is applied at the device's next midnight. All
 * subtasks share this task's Info, so the Status each one leaves is what the following check
 * reads.
 */
using System;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.ADR
{
    public class ADRSynchronizeTimeTask : AdrTaskBase, ISynchronizeTimeTask
    {
        /// <summary>
        /// Slots are numbered from 1, so only slots 1 and 2 are probed.
        /// </summary>
        private const int MaximumTimeChangeSlots = 2;
        /// <summary>
        /// Seconds allowed between the read-back device time and the local time taken just after
        /// the set.
        /// </summary>
        private const double MaximumTimeDifferenceAfterChange = 1.05;
        private readonly ILog _logger = LogManager.GetLogger(typeof(ADRSynchronizeTimeTask));
        private readonly IDateTimeProvider _dateTime;

        private readonly AdrTimeObject _myTime = new AdrTimeObject();
        private readonly IAdrObject _settingObject;

        public ADRSynchronizeTimeTask(IAdrListener listener, IAdrSend sendUsing, IDateTimeProvider dateTimeProvider)
            : base(listener, sendUsing)
        {
            _dateTime = dateTimeProvider;
            _settingObject = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.RecorderSettings,
                                                                      new AdrObjectId<RecorderSettingsIdentifier>(RecorderSettingsIdentifier.TimeSite, _myTime));
        }

        public TimeSynchronizationResult SynchronizationResult { get; set; }

        protected override void InternalTrigger(object commandParameters)
        {
            var time1 = _dateTime.Now;
            var getTimeTask = new AdrGetTimeTask(Listener, Send) { Info = Info };
            getTimeTask.Execute(this);
            var time2 = _dateTime.Now;

            // A failed read leaves SynchronizationResult as it was and attempts nothing further.
            if (Info.Status == TaskStatus.Failed)
                return;

            // This is the round-trip time of the get. Half of it is added to the time the request
            // left, on the assumption that the reply was made half way through the session. For
            // example, a 200 ms round trip adds 100 ms.
            var roundTrip = time2 - time1;
            // We have 1 transmission side, so assume it was half the session time.
            var timeDifference = time1.Subtract(getTimeTask.Time) + TimeSpan.FromTicks(roundTrip.Ticks / 2);

            // check if time is set.
            var setThenGetTask = new AdrSetThenGetObject(Listener, Send)
                           {
                               Info = Info,
                               Setting = _settingObject
                           };
            // _myTime backs _settingObject, so this assignment decides the value written to the
            // device.
            _myTime.Time = _dateTime.Now;
            setThenGetTask.Execute(this);
            var time3 = _dateTime.Now;

            // Result of get was OK
            if (Info.Status == TaskStatus.Completed)
            {
                // Does the time read back match the local time?
                if (Math.Abs(_myTime.Time.Subtract(time3).TotalSeconds) <= MaximumTimeDifferenceAfterChange)
                {
                    SynchronizationResult = TimeSynchronizationResult.TimeAdjustmentAccepted;
                    return;
                }
            }

            // just sent time, now setup to be the schedule
            var index = 1;
            AdrTimeChangeDetail details;
            do
            {
                // find unused slot.  
                details = GetScheduledTimeChange(index);
                if ( details.Active == false)
                {
                    break;
                }
                // If every slot is active, details ends as null, nothing is scheduled and
                // SynchronizationResult is unchanged. Each probe costs one get from the device.
                details = null;
                index++;
            } while(index<=MaximumTimeChangeSlots);

            if (details != null)
            {
                // The change happens at midnight after the date the device reported, not the local
                // date. For example, a reading of 23:10 schedules the change for 00:00 the next
                // day.
                var scheduledTime = getTimeTask.Time.AddDays(1).Date;
                details.At = scheduledTime;
                // Example: local time 10:00:00.000 when the get was sent, the device showing
                // 09:59:50 and a 200 ms round trip give an offset of 10.1 s, so the clock moves
                // from midnight to 00:00:10.1.
                details.ChangeTo = scheduledTime.Add(timeDifference);
                details.Active = true;

                // The array holds only the free slot, so only that slot's detail is encoded.
                var scheduled = new AdrTimeChangeArray
                                    {
                                        [index] = details
                                    };

                var timeChangeSetting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.ScheduledTimeChange, new AdrObjectId<TriggerIdentifier>(TriggerIdentifier.NextDateTimeTriggerData, scheduled));

                var setTask = new AdrSetObjectTask(Listener, Send) { Info = Info, Setting = timeChangeSetting };
                setTask.Execute(this);
                // A failed schedule write leaves the result as it was.
                if (Info.Status == TaskStatus.Completed)
                {
                    SynchronizationResult = TimeSynchronizationResult.TimeAdjustmentAcceptedButDeferred;
                }
            }    
        }

        /// <summary>
        /// Sends a get for slot i alone and returns the same detail object placed in the request,
        /// so whatever the get decodes into it reaches the caller.
        /// </summary>
        private AdrTimeChangeDetail GetScheduledTimeChange(int i)
        {
            var empty = new AdrTimeChangeDetail();
            var scheduled = new AdrTimeChangeArray
            {
                [i] = empty
            };

            var timeChangeSetting = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.ScheduledTimeChange, new AdrObjectId<TriggerIdentifier>(TriggerIdentifier.NextDateTimeTriggerData, scheduled));

            var getTask = new AdrGetObjectTask(Listener, Send) { Info = Info, Setting = timeChangeSetting };
             getTask.Execute(this);    
            return empty;
        }

        protected override ILog Logger
        {
            get { return _logger; }
        }
    }
}
