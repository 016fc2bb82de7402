/*
 * Command that sets the device clock to the value assigned to Time.
 */
using System;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Tasks
{
    public interface ISetTimeTask : ITormeraCommand
    {
        DateTime Time { get; set; }
    }
}
