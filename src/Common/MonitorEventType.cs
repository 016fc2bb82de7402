/*
 * Flag set of the kinds of data to monitor; the values skip bits and use 1, 4 and 16.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    [Flags]
    public enum MonitorEventType
    {
        Raw = 0x01,
        Filtered = 0x04,
        PerVehicleRecords = 0x10
    }
}
