using System.Collections.Generic;

namespace Tormera.Common.Messages
{
    /// <summary>
    /// Gives the localized text of a message key; the derived class fills Messages.
    /// </summary>
    public abstract class LocalizedMessageProviderBase
    {
        protected IDictionary<string, string> Messages { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The text of the key, or the key itself when it has none.
        /// </summary>
        public string GetMessage(string key)
        {
            return Messages.TryGetValue(key, out var text) ? text : key;
        }
    }
}
