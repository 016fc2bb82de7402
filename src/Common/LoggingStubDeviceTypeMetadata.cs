/*
 * Device metadata registered as "LoggingStubDevice". It builds a new device for each request and
 * hands it to an optional callback, such as one calling Update, before returning it.
 */
using System;
using Tormera.Communications;

namespace Tormera.Devices.DataCollection.Common
{
    public class LoggingStubDeviceTypeMetadata : GenericDeviceMetadata<LoggingStubDevice, IStreamBasedChannel>
    {
        private readonly Action<LoggingStubDevice> _onDeviceCreationAction;

        public LoggingStubDeviceTypeMetadata(Action<LoggingStubDevice> onDeviceCreationAction) : base("LoggingStubDevice")
        {
            _onDeviceCreationAction = onDeviceCreationAction;
        }

        protected override LoggingStubDevice GetDeviceInstance()
        {
            var result = new LoggingStubDevice();
            // A null callback is skipped.
            _onDeviceCreationAction?.Invoke(result);
            return result;
        }
    }
}
