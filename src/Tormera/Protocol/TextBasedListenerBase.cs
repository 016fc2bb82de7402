using System;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using Tormera.Common;

namespace Tormera.Protocol
{
    /// <summary>
    /// Finds text messages that match MessageRegex in the data it is handed. Text between messages
    /// is passed on through UnprocessedData; a tail that PartialMessageRegex matches up to its end
    /// may be the start of a message still arriving, and is kept for the next data.
    /// </summary>
    public abstract class TextBasedListenerBase : IProtocolListener2
    {
        private readonly VerboseDump _verboseDump;
        private string _text = string.Empty;

        protected TextBasedListenerBase(ILog logger, VerboseDump verboseDump)
        {
            Logger = logger;
            _verboseDump = verboseDump;
        }

        protected ILog Logger { get; private set; }

        protected Regex MessageRegex { get; set; }

        protected Regex PartialMessageRegex { get; set; }

        public event EventHandler<EventArgs<byte[]>> UnprocessedData;

        protected abstract void ProcessMatchedMessage(Match match);

        public void ProcessData(byte[] data)
        {
            _verboseDump?.Dump(data);
            _text += Encoding.ASCII.GetString(data);

            var position = 0;
            foreach (Match match in MessageRegex.Matches(_text))
            {
                PassOn(_text.Substring(position, match.Index - position));
                ProcessMatchedMessage(match);
                position = match.Index + match.Length;
            }

            var rest = _text.Substring(position);
            var heldFrom = StartOfPartialMessage(rest);
            PassOn(rest.Substring(0, heldFrom));
            _text = rest.Substring(heldFrom);
        }

        /// <summary>
        /// The earliest position from which the whole tail matches PartialMessageRegex, or the
        /// length of the text when no tail does.
        /// </summary>
        private int StartOfPartialMessage(string text)
        {
            if (PartialMessageRegex == null) return text.Length;
            for (var start = 0; start < text.Length; start++)
            {
                var match = PartialMessageRegex.Match(text, start);
                if (match.Success && match.Index == start && match.Index + match.Length == text.Length)
                {
                    return start;
                }
            }
            return text.Length;
        }

        private void PassOn(string text)
        {
            if (text.Length == 0) return;
            UnprocessedData.Raise(this, GenericEventArgs.CreateFrom(Encoding.ASCII.GetBytes(text)), true);
        }
    }
}
