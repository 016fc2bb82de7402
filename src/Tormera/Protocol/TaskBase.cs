using System;
using System.Threading;
using Tormera.Common;

namespace Tormera.Protocol
{
    /// <summary>
    /// Base of the protocol tasks. Execute runs InternalTrigger on the caller's thread; a message
    /// timer, started by the task after each send, calls OnMessageTimeout when MessageTimeout
    /// seconds pass without being restarted or stopped.
    /// </summary>
    public abstract class TaskBase : ITormeraCommand
    {
        private readonly object _timerLock = new object();
        private Timer _messageTimer;
        private volatile bool _abortRequested;

        protected TaskBase()
        {
            MessageRetries = 2;
            MessageTimeout = 6;
        }

        public TaskInfo Info { get; set; }

        public ITormeraCommand Parent { get; set; }

        /// <summary>
        /// The task that runs this one as a step. Such a step leaves Info.Done to its parent.
        /// </summary>
        public ITormeraCommand ParentProtocolTask { get; set; }

        /// <summary>
        /// Resends after the first attempt.
        /// </summary>
        public int MessageRetries { get; set; }

        /// <summary>
        /// Seconds to wait for a reply before OnMessageTimeout.
        /// </summary>
        public int MessageTimeout { get; set; }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// True after RequestAbort, or once the task's cancellation token source is cancelled.
        /// </summary>
        public bool AbortRequested => _abortRequested || (CancellationTokenSource != null && CancellationTokenSource.IsCancellationRequested);

        public event EventHandler<MessageRetryEventArgs> OnMessageRetry;

        public void Execute()
        {
            Execute((object) null);
        }

        /// <summary>
        /// Runs this task as a step of parent.
        /// </summary>
        public void Execute(ITormeraCommand parent)
        {
            Parent = parent;
            ParentProtocolTask = parent;
            Execute((object) null);
        }

        public void Execute(object commandParameters)
        {
            try
            {
                InternalTrigger(commandParameters);
            }
            finally
            {
                StopMessageTimer();
            }
        }

        public void RequestAbort()
        {
            _abortRequested = true;
        }

        /// <summary>
        /// The work of the task. A task driven through methods of its own, such as a monitor, has
        /// nothing to run when triggered.
        /// </summary>
        protected virtual void InternalTrigger(object commandParameters)
        {
        }

        /// <summary>
        /// Called on a timer thread when a reply has not come within MessageTimeout seconds.
        /// </summary>
        protected abstract void OnMessageTimeout();

        /// <summary>
        /// Starts the timer again from zero.
        /// </summary>
        protected void StartMessageTimer()
        {
            lock (_timerLock)
            {
                if (_messageTimer == null)
                {
                    _messageTimer = new Timer(state => OnMessageTimeout());
                }
                _messageTimer.Change(TimeSpan.FromSeconds(MessageTimeout), Timeout.InfiniteTimeSpan);
            }
        }

        protected void StopMessageTimer()
        {
            lock (_timerLock)
            {
                _messageTimer?.Dispose();
                _messageTimer = null;
            }
        }

        protected void RaiseMessageRetryEvent(object sender, int retryNumber)
        {
            RaiseMessageRetryEvent(sender, new MessageRetryEventArgs(retryNumber));
        }

        /// <summary>
        /// Also serves as a handler, so a step's retries are reported as this task's own.
        /// </summary>
        protected void RaiseMessageRetryEvent(object sender, MessageRetryEventArgs e)
        {
            OnMessageRetry?.Invoke(sender, e);
        }
    }
}
