using System;

namespace Tormera.Common
{
    /// <summary>
    /// Progress of one bar: Current of Total, with Level 1 for the overall bar and 2 for the bar of
    /// the item in hand.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Clears the level-1 bar.
        /// </summary>
        public new static readonly ProgressEventArgs Empty = new ProgressEventArgs(string.Empty, 0, 0, 1);

        /// <summary>
        /// Clears the level-2 bar.
        /// </summary>
        public static readonly ProgressEventArgs EmptyLevelTwo = new ProgressEventArgs(string.Empty, 0, 0, 2);

        public ProgressEventArgs(string message, long total, long current, int level)
        {
            Message = message;
            Total = total;
            Current = current;
            Level = level;
        }

        public string Message { get; private set; }
        public long Total { get; private set; }
        public long Current { get; private set; }
        public int Level { get; private set; }
    }

    public interface IProgressProvider
    {
        event EventHandler<ProgressEventArgs> OnProgressUpdate;
    }

    /// <summary>
    /// Reports the progress of one job, such as a transfer, on a fixed bar level.
    /// </summary>
    public class SimpleProgressProvider : IProgressProvider
    {
        private readonly int _level;

        public SimpleProgressProvider(int level)
        {
            _level = level;
        }

        public event EventHandler<ProgressEventArgs> OnProgressUpdate;

        public void ReportProgress(string message, long total, long current)
        {
            OnProgressUpdate?.Invoke(this, new ProgressEventArgs(message, total, current, _level));
        }
    }

    /// <summary>
    /// Passes a step task's progress on to its parent's handlers, together with the step's status
    /// text at that moment.
    /// </summary>
    public class ProgressAndStatusPropagation
    {
        private readonly EventHandler<StatusEventArgs> _statusUpdate;
        private readonly EventHandler<ProgressEventArgs> _progressUpdate;
        private ITormeraCommand _source;

        /// <summary>
        /// Either handler may be null, and that part is then not passed on.
        /// </summary>
        public ProgressAndStatusPropagation(EventHandler<StatusEventArgs> statusUpdate, EventHandler<ProgressEventArgs> progressUpdate)
        {
            _statusUpdate = statusUpdate;
            _progressUpdate = progressUpdate;
        }

        public void BindToEvents(ITormeraCommand task)
        {
            _source = task;
            if (task is IProgressProvider provider) provider.OnProgressUpdate += Propagate;
        }

        public void UnbindFromEvents(ITormeraCommand task)
        {
            if (task is IProgressProvider provider) provider.OnProgressUpdate -= Propagate;
            _source = null;
        }

        private void Propagate(object sender, ProgressEventArgs e)
        {
            _progressUpdate?.Invoke(sender, e);
            var statusText = _source?.Info?.StatusText;
            if (_statusUpdate != null && !string.IsNullOrEmpty(statusText))
            {
                _statusUpdate(sender, new StatusEventArgs(statusText, DateTime.Now));
            }
        }
    }
}
