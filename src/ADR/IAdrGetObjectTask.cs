/*
 * Command that fetches one setup object under a parent task and flags when the device does not
 * support the operation.
 */
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public interface IAdrGetObjectTask : ITormeraCommand
    {
        ITormeraCommand ParentProtocolTask { get; set; }
        IAdrObject Setting { get; set; }
        bool OperationNotSupported { get; }
    }
}
