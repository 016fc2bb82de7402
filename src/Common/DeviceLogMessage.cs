using FluentNHibernate.Mapping;
using Tormera.Communications;

namespace Tormera.Devices.DataCollection.Common
{
    /// <summary>
    /// A stored log message of a device.
    /// </summary>
    public class DeviceLogMessage : IDeviceLogMessage
    {
        public virtual int Id { get; set; }

        public virtual IDevice Device { get; set; }
    }

    public class DeviceLogMessageMap : ClassMap<DeviceLogMessage>
    {
        public DeviceLogMessageMap()
        {
            Table("DeviceLogMessages");
            Id(x => x.Id);
            // A message whose device row is gone loads with a null device instead of failing.
            References(x => x.Device).Column("Devices_Id").NotFound.Ignore();
        }
    }
}
