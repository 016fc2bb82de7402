/*
 * Command that synchronizes the device clock and reports whether the adjustment was accepted.
 */
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface ISynchronizeTimeTask : ITormeraCommand
    {
        TimeSynchronizationResult SynchronizationResult { get; set; }
    }       
}
