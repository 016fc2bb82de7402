using System;
using System.IO;

namespace Tormera.Communications
{
    public enum ChannelState
    {
        Closed,
        Connecting,
        Connected,
        Disconnecting
    }

    /// <summary>
    /// The settings a channel is opened with.
    /// </summary>
    public interface IChannelSettings
    {
    }

    /// <summary>
    /// A connection to a device. AfterOpen is raised once it is open and usable.
    /// </summary>
    public interface IChannel
    {
        string Name { get; set; }
        IChannelSettings Settings { get; set; }
        ChannelState ConnectionState { get; }
        event EventHandler AfterOpen;
        bool Open();
        bool Close();
    }

    /// <summary>
    /// A channel that carries bytes: replies are read from Input and requests written to Output.
    /// </summary>
    public interface IStreamBasedChannel : IChannel
    {
        Stream Input { get; }
        Stream Output { get; }
    }

    /// <summary>
    /// Settings of a serial line, with the retries and reply timeout (in seconds) that the tasks on
    /// it use.
    /// </summary>
    public class RS232ChannelSettings : IChannelSettings
    {
        public long MessageRetries { get; set; } = 2;

        public long MessageTimeout { get; set; } = 6;
    }
}
