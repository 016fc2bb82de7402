using log4net;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Writes one setup object, Setting, to the recorder; it completes when the recorder reports
    /// the value taken.
    /// </summary>
    public class AdrSetObjectTask : AdrObjectTaskBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrSetObjectTask));

        public AdrSetObjectTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
        }

        protected override SetupObjectDirection Direction => SetupObjectDirection.Set;

        protected override ILog Logger => _logger;
    }
}
