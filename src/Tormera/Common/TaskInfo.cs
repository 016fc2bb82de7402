namespace Tormera.Common
{
    /// <summary>
    /// What a task reports to its caller: its name and description, status, status text, progress
    /// and whether it has finished.
    /// </summary>
    public class TaskInfo
    {
        private TaskStatus _status;

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// With UseDefaultStatusText set, each status change also sets StatusText to the name of
        /// the new status.
        /// </summary>
        public TaskStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                if (UseDefaultStatusText)
                {
                    StatusText = value.ToString();
                }
            }
        }

        public string StatusText { get; set; }

        public bool UseDefaultStatusText { get; set; }

        /// <summary>
        /// Percent complete, 0 to 100.
        /// </summary>
        public byte ProgressPercent { get; set; }

        /// <summary>
        /// Set once the task that owns this info has finished, whatever its outcome.
        /// </summary>
        public bool Done { get; set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1} {2}% {3}", Name, Status, ProgressPercent, StatusText);
        }
    }
}
