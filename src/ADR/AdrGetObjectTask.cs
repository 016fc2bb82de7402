using log4net;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Reads one setup object from the recorder into Setting.
    /// </summary>
    public class AdrGetObjectTask : AdrObjectTaskBase, IAdrGetObjectTask
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdrGetObjectTask));

        public AdrGetObjectTask(IAdrListener listener, IAdrSend sendUsing) : base(listener, sendUsing)
        {
        }

        protected override SetupObjectDirection Direction => SetupObjectDirection.Get;

        protected override ILog Logger => _logger;
    }
}
