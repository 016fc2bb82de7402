/*
 * A data device that records the full type name of each task it is asked to create. The
 * constructor wraps every fallback factory entry so that creating a task logs its key first.
 * Update replaces one entry with a caller-supplied creator that is logged the same way.
 * SawRequestFor checks the log, and MessagesSent shows the bytes written to its logging channel.
 */
using System.Collections.Generic;
using System.Linq;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.ADR.Tasks;
using Tormera.Devices.DataCollection.Tasks;

namespace Tormera.Devices.DataCollection.Common
{
    public class LoggingStubDevice : DataDeviceBase
    {
        public readonly List<string> RequestedTasks = new List<string>();
        private readonly IAdrSetupFile _studyConfiguration = new ADRSetupFile();
        private readonly LoggingStubChannel _channel = new LoggingStubChannel();

        public LoggingStubDevice()
            : base(new NullDeviceSettings(), new NullTasks())
        {
            Channel = _channel;
            // The channel id becomes the type name "LoggingStubChannel".
            DeviceSettings.ChannelId = _channel.GetType().Name;

            // Each lambda captures its own entry, because foreach declares a new variable on each
            // pass. A request is logged when the task is created, not when it runs.
            foreach (var entry in FallbackTaskFactory.TaskDictionary)
            {
                TaskFactory.TaskDictionary[entry.Key] = () =>
                {
                    LogRequestedTask(entry.Key);
                    return entry.Value.Invoke();
                };
            }
        }

        private void LogRequestedTask(string taskType)
        {
            RequestedTasks.Add(taskType);
        }

        protected internal override IEnumerable<KeyValuePair<int, ArrayDetails>> ArrayDetails() { throw new System.NotImplementedException(); }
        protected internal override ArrayDetails DetailsForArray(int index) { throw new System.NotImplementedException(); }
        public override IAdrSetupFile StudyConfiguration { get { return _studyConfiguration; } }


        /// <summary>
        /// The key is typeof(TType).FullName, the same key SawRequestFor&lt;TType&gt; searches for,
        /// and any existing entry for that key is overwritten.
        /// </summary>
        public void Update<TType>(CreateCommand method)
        {
            TaskFactory.TaskDictionary[typeof(TType).FullName] = () =>
            {
                LogRequestedTask(typeof(TType).FullName);
                return method.Invoke();
            };
        }

        public bool SawRequestFor<T>()
        {
            // True if the type was requested at least once; repeated requests are all kept in
            // RequestedTasks.
            return RequestedTasks.Contains(typeof (T).FullName);
        }

        public List<byte[]> MessagesSent => _channel.MessagesSent;
    }
}
