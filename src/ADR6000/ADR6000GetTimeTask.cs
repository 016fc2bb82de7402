/*
 * Asks the device for its current date and time with an HTTP GET and parses the reply into Time.
 * The base task calls ResponseStringValid only after an OK reply, and its return value decides
 * whether the task is Completed or Failed.
 */
using System;
using System.Globalization;
using log4net;
using Tormera.Communications;
using Tormera.Devices.DataCollection.Tasks;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    internal class ADR6000GetTimeTask : Adr6000HttpGetTask, IGetTimeTask
    {
        private readonly string _deviceName;
        /// <summary>
        /// Stays DateTime.MinValue until a reply parses, so a failed run leaves the previous value
        /// in place.
        /// </summary>
        public DateTime Time { get; private set; } = DateTime.MinValue;
        private readonly ILog _logger = LogManager.GetLogger(typeof(ADR6000GetTimeTask));

        internal ADR6000GetTimeTask(IHttpTransfer connection, string deviceName) : base(connection)
        {
            _deviceName = deviceName;
        }

        protected override string GetUrl()
        {
            return string.Format("http://{0}/CurrentDateTime", _deviceName);
        }
        
        protected override bool ResponseStringValid(string responseString)
        {
            var valid = false;

            try
            {
                // The reply must match the pattern exactly, with a literal T and a trailing Z;
                // AdjustToUniversal keeps the result in UTC rather than converting it to local
                // time.
                Time = DateTime.ParseExact(responseString, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal);
                valid = true;
            }
            catch (FormatException exception)
            {
                // Format and argument errors are logged and turn into false, which the base task
                // reports as a failed request.
                _logger.Warn("Caught a format exception while attempting to process time.", exception);
            }
            catch (ArgumentException exception)
            {
                _logger.Warn("Caught an argument exception while attempting to process time.", exception);
            }
            catch (Exception exception)
            {
                _logger.Error("Unexpected Exception while attempting to process time.", exception);
                // Any other exception is rethrown, so it leaves the trigger instead of being
                // reported as a bad reply.
                throw;
            }

            return valid;
        }
        
        protected override string GetRequestDescription()
        {
            return ADR6000Resources.Requesting_current_date_and_time;
        }
    }
}
