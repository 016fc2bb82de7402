/*
 * A channel that simulates open and close in memory, raising state changes and the before and
 * after events in a fixed order. One LoggingStream serves as both input and output, so everything
 * written is kept in MessagesSent and reads return nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tormera.Communications;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Common
{
    public class LoggingStubChannel : IStreamBasedChannel
    {
        private readonly LoggingStream _loggingStream;
        private ChannelState _connectionState;

        public event EventHandler<EventArgs<ChannelState>> ConnectionStateChanged;

        public LoggingStubChannel()
        {
            _loggingStream = new LoggingStream();
        }

        public ChannelState ConnectionState
        {
            get
            {
                return _connectionState;
            }
            set
            {
                // The event fires only on a real change. Each Open still raises two changes
                // (Connecting, then Connected), even when the channel is already connected.
                if (value != _connectionState)
                {
                    _connectionState = value;
                    // The event receives the new state wrapped in generic event args.
                    ConnectionStateChanged?.Invoke(this, GenericEventArgs.CreateFrom(_connectionState));
                }
            }
        }

        /// <summary>
        /// The empty connection string is passed through but is never used by Open(string).
        /// </summary>
        public bool Open() => Open(string.Empty);

        public bool Close()
        {
            // Order: Disconnecting, BeforeClose, Closed, AfterClose. Close always succeeds.
            ConnectionState = ChannelState.Disconnecting;
            BeforeClose?.Invoke(this, EventArgs.Empty);
            ConnectionState = ChannelState.Closed;
            AfterClose?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public event EventHandler BeforeOpen;

        public event EventHandler AfterOpen;

        public event EventHandler BeforeClose;

        public event EventHandler AfterClose;
        public string Name { get; set; }
        public IChannelSettings Settings { get; set; }
        public string SettingsAsString { get; set; }
        public string StatusText { get; private set; }
        public string LastStatusText { get; private set; }
        public DateTime LastUpdate { get; set; }
        /// <summary>
        /// Has no effect and always reports success.
        /// </summary>
        public bool RefreshSettings()
        {
            return true;
        }

        /// <summary>
        /// Simulates opening the channel and raises the open events.
        /// </summary>        
        /// <returns>Always True</returns>
        public bool Open(string connectionData)
        {
            // Mirrors Close: Connecting, BeforeOpen, Connected, AfterOpen.
            ConnectionState = ChannelState.Connecting;
            BeforeOpen?.Invoke(this, EventArgs.Empty);
            ConnectionState = ChannelState.Connected;
            AfterOpen?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Input and Output are the same object, so anything written can be checked through
        /// MessagesSent.
        /// </summary>
        public Stream Input => _loggingStream;
        public Stream Output => _loggingStream;

        public List<byte[]> MessagesSent => _loggingStream.MessagesSent;
    }
}
