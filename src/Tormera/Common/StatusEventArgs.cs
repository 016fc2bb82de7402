using System;

namespace Tormera.Common
{
    public enum StatusLevel
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// A status message. It is either plain text, or a message key of a source whose message
    /// provider gives the text, with Parameters to fill it in.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string source, string messageKey, DateTime time, StatusLevel level)
        {
            Source = source;
            MessageKey = messageKey;
            Time = time;
            Level = level;
        }

        public StatusEventArgs(string message, DateTime time)
        {
            Message = message;
            Time = time;
            Level = StatusLevel.Information;
        }

        public string Source { get; private set; }
        public string MessageKey { get; private set; }
        public string Message { get; private set; }
        public string Parameters { get; set; }
        public DateTime Time { get; private set; }
        public StatusLevel Level { get; private set; }
    }

    public class MessageRetryEventArgs : EventArgs
    {
        public MessageRetryEventArgs(int retryNumber)
        {
            RetryNumber = retryNumber;
        }

        /// <summary>
        /// 1 for the first resend.
        /// </summary>
        public int RetryNumber { get; private set; }
    }
}
