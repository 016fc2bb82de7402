using log4net;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Writes Setting to the recorder and reads it straight back into the same object, so that it
    /// holds afterwards what the recorder kept. Both steps report through this task's Info.
    /// </summary>
    public class AdrSetThenGetObject : AdrTaskBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrSetThenGetObject));

        public AdrSetThenGetObject(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
        }

        public IAdrObject Setting { get; set; }

        protected override ILog Logger => _logger;

        protected override void InternalTrigger(object commandParameters)
        {
            VerifyRequiredProperties();
            var set = new AdrSetObjectTask(Listener, Send) { Info = Info, Setting = Setting, MessageRetries = MessageRetries, MessageTimeout = MessageTimeout };
            set.OnMessageRetry += RaiseMessageRetryEvent;
            set.Execute(this);
            if (Info.Status == TaskStatus.Completed)
            {
                var get = new AdrGetObjectTask(Listener, Send) { Info = Info, Setting = Setting, MessageRetries = MessageRetries, MessageTimeout = MessageTimeout };
                get.OnMessageRetry += RaiseMessageRetryEvent;
                get.Execute(this);
            }

            if (ParentProtocolTask == null)
            {
                Info.Done = true;
            }
        }
    }
}
