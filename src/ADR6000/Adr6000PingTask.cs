/*
 * Checks that the device answers by sending a GET to /data; PingResult is true only after a run
 * that got an OK reply with a non-empty body.
 */
using Tormera.Common;
using Tormera.Communications;
using Tormera.Protocol.Tasks;

// ReSharper disable once CheckNamespace
namespace Tormera.Devices.DataCollection.ADR6000
{
    internal class Adr6000PingTask : Adr6000HttpGetTask, IPingTask
    {
        private readonly string _deviceName;

        /// <summary>
        /// Reflects the status of the last run, so it is read after triggering.
        /// </summary>
        public bool PingResult => Info.Status == TaskStatus.Completed;

        public Adr6000PingTask(IHttpTransfer connection, string deviceName) : base(connection)
        {
            _deviceName = deviceName;
        }
        
        protected override string GetUrl()
        {
            return $"http://{_deviceName}/data";
        }

        protected override string GetRequestDescription()
        {
            return "Attempting to communicate";
        }
    }
}
