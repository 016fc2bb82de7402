using FluentNHibernate.Mapping;
using Tormera.Communications;

namespace Tormera.Devices.DataCollection.Common
{
    /// <summary>
    /// The base map of all devices: one Devices row per device, which the map of each kind of
    /// device extends with a table of its own.
    /// </summary>
    public class DeviceMap : ClassMap<IDevice>
    {
        public DeviceMap()
        {
            Table("Devices");
            Id(x => x.Id);
        }
    }
}
