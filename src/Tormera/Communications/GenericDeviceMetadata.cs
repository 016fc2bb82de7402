using System;
using System.Globalization;

namespace Tormera.Communications
{
    /// <summary>
    /// Describes a kind of device: its name, the channels it can be reached through, and how a
    /// device of that kind is created on a channel.
    /// </summary>
    public abstract class GenericDeviceMetadata<TDevice, TChannel> where TDevice : IDevice, new() where TChannel : class, IChannel
    {
        protected GenericDeviceMetadata(string deviceTypeName)
        {
            DeviceTypeName = deviceTypeName;
        }

        public string DeviceTypeName { get; private set; }

        /// <summary>
        /// A channel of type TChannel that also passes AdditionalChannelValidation.
        /// </summary>
        public bool IsChannelSupported(IChannel channel)
        {
            return channel is TChannel typedChannel && AdditionalChannelValidation(typedChannel);
        }

        /// <summary>
        /// A new device on the channel; a channel the kind does not support throws
        /// ArgumentException.
        /// </summary>
        public TDevice CreateDevice(IChannel channel)
        {
            if (!IsChannelSupported(channel))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resource.ChannelNotSupported, channel?.GetType().Name, DeviceTypeName), nameof(channel));
            }

            var device = GetDeviceInstance();
            device.Channel = channel;
            return device;
        }

        protected virtual bool AdditionalChannelValidation(TChannel channel)
        {
            return true;
        }

        protected virtual TDevice GetDeviceInstance()
        {
            return new TDevice();
        }
    }
}
