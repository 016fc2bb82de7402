/*
 * Command that closes the device connection; ForceClose chooses whether the close is forced.
 */
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface ICloseConnectionTask : ITormeraCommand
    {
        bool ForceClose { get; set; }
    }
}
