/*
 * Command that reads the device firmware version and exposes it as text.
 */
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public interface IGetFirmwareVersion : ITormeraCommand
    {
        string FirmwareVersion { get; }
    }
}
