/*
 * Sets the device clock by POSTing the current UTC time from the time provider, then reads back
 * the time the device returns. The change is accepted only if that time is close to the time sent.
 * SynchronizationResult starts as denied and becomes accepted only inside that window. The base
 * trigger calls PostData, which records _sentTime, before ResponseStringValid compares against it.
 */
using System;
using System.Globalization;
using log4net;
using Tormera.Core;
using Tormera.Devices.DataCollection.Tasks;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    internal class Adr6000SynchronizeTimeTask : ADR6000HttpPostTask, ISynchronizeTimeTask
    {
        private readonly ITime _dateTime;
        private readonly string _deviceName;

        /// <summary>
        /// Upper bound of the accepted window, in seconds; the lower bound is just under one second
        /// early.
        /// </summary>
        private const int MaxSetDifference = 5; //seconds

        private DateTime _sentTime;

        internal Adr6000SynchronizeTimeTask(ITime dateTimeProvider, Tormera.Communications.IHttpTransfer transferUsing, string deviceName) : base(transferUsing)
        {
            _dateTime = dateTimeProvider;
            _deviceName = deviceName;
            SynchronizationResult = TimeSynchronizationResult.TimeAdjustmentDenied;
        }

        protected override string PostUrl()
        {
            return $"http://{_deviceName}/CurrentDateTime";
        }

        protected override string PostData()
        {
            _sentTime = _dateTime.UtcNow();
            // Only whole seconds are sent, while _sentTime keeps its fraction. The device can
            // therefore return a time slightly earlier than _sentTime, and the -1 bound allows for
            // that.
            return string.Format(CultureInfo.InvariantCulture, "time={0:yyyy-MM-ddTHH:mm:ssZ}", _sentTime);
        }

        private readonly ILog _logger = LogManager.GetLogger(typeof(Adr6000SynchronizeTimeTask));

        protected override bool ResponseStringValid(string responseString)
        {
            var valid = false;

            try
            {
                var resultTime = DateTime.ParseExact(responseString,"yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                // The difference is measured against the time sent, so the round trip does not
                // count against the device.
                var diff = resultTime.Subtract(_sentTime);
                // Sent at 12:00:00.700, a reply of 12:00:00 gives -0.7 s and is accepted, while
                // 12:00:06 gives 5.3 s and is denied.
                if (diff.TotalSeconds > -1 && diff.TotalSeconds <= MaxSetDifference)
                {
                    valid = true;
                    SynchronizationResult = TimeSynchronizationResult.TimeAdjustmentAccepted;
                    Info.StatusText = string.Format(ADR6000Resources.TimeUpdatedSuccessfully, resultTime.ToLocalTime());
                }
                else
                {
                    _logger.WarnFormat("Time returned by the ADR 6000 after the synchronization attempt was {0} different from the PC time. The maximum permitted difference is {1} seconds", diff,
                        MaxSetDifference);
                    // A rejected reply returns false, which fails the task, and
                    // SynchronizationResult keeps its earlier value.
                    Info.StatusText = "The time update was not accepted by the remote device.";
                }
            }
            catch (FormatException exception)
            {
                _logger.Warn("Caught a format exception while attempting to process time.", exception);
            }
            catch (ArgumentException exception)
            {
                _logger.Warn("Caught an argument exception while attempting to process time.", exception);
            }


            return valid;
        }

        public TimeSynchronizationResult SynchronizationResult { get; set; }
        protected override string GetRequestDescription()
        {
            return "Attempting to set current time.";
        }
    }
}
