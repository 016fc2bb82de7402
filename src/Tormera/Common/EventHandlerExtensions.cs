using System;
using log4net;

namespace Tormera.Common
{
    /// <summary>
    /// Raises events without the null check at every call site.
    /// </summary>
    public static class EventHandlerExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EventHandlerExtensions));

        public static void Raise(this EventHandler handler, object sender)
        {
            Raise(handler, sender, EventArgs.Empty);
        }

        /// <summary>
        /// With isolateSubscribers set, each subscriber is called on its own and an exception it
        /// throws is logged, so the other subscribers, and the reader that raised the event, carry
        /// on. Without it an exception reaches the caller.
        /// </summary>
        public static void Raise(this EventHandler handler, object sender, EventArgs e, bool isolateSubscribers = false)
        {
            if (handler == null) return;
            if (!isolateSubscribers)
            {
                handler(sender, e);
                return;
            }

            foreach (EventHandler subscriber in handler.GetInvocationList())
            {
                Invoke(() => subscriber(sender, e));
            }
        }

        public static void Raise<T>(this EventHandler<T> handler, object sender, T e, bool isolateSubscribers = false)
        {
            if (handler == null) return;
            if (!isolateSubscribers)
            {
                handler(sender, e);
                return;
            }

            foreach (EventHandler<T> subscriber in handler.GetInvocationList())
            {
                Invoke(() => subscriber(sender, e));
            }
        }

        private static void Invoke(Action call)
        {
            try
            {
                call();
            }
            catch (Exception exception)
            {
                Logger.Error("An event subscriber threw an exception.", exception);
            }
        }
    }
}
