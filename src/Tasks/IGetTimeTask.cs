/*
 * Command that reads the device clock and exposes the result as Time.
 */
using System;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface IGetTimeTask : ITormeraCommand 
    {
        DateTime Time { get; }
    }
}
