/*
 * Deletes every stored device log message whose Device reference is null.
 */
using System;
using System.Linq;
using Tormera.Common.Data;
using Tormera.Data;

namespace Tormera.Devices.DataCollection.Common
{
    internal class VerifyAndRepairDeviceLogMessages : IVerifyAndRepair
    {
        private readonly IDataPersistence _persistUsing;

        public VerifyAndRepairDeviceLogMessages(IDataPersistence persistUsing)
        {
            _persistUsing = persistUsing;
        }

        public void VerifyAndRepair()
        {
            // Loads every DeviceLogMessage, with no query parameters, and filters for a null
            // Device in memory.
            var messages = _persistUsing.Retrieve<IDeviceLogMessage>("FROM DeviceLogMessage", Array.Empty<QueryParameter>());
            var orphanedMessages = messages.Where(message => message.Device == null);
            foreach (var orphanedMessage in orphanedMessages)
            {
                // Rows are deleted one at a time through the persistence layer, as the filtered
                // sequence is enumerated.
                _persistUsing.Delete(orphanedMessage);
            }
        }
    }
}
