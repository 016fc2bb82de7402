using log4net;
using Tormera.Common;

namespace Tormera.Protocol
{
    /// <summary>
    /// Logs received data in hex at debug level while Enabled. It starts enabled when the
    /// VerboseCommunicationsDump setting is on.
    /// </summary>
    public class VerboseDump
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VerboseDump));
        private readonly string _format;

        /// <param name="format">Log text with {0} where the hex data goes.</param>
        public VerboseDump(string format)
        {
            _format = format;
            Enabled = Properties.Settings.Default.VerboseCommunicationsDump;
        }

        public bool Enabled { get; set; }

        public void Dump(byte[] data)
        {
            if (Enabled && Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(_format, data.ToHexString());
            }
        }
    }
}
