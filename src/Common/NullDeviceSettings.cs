/*
 * Device settings with no values. SetSingleValue rejects every name by returning false, and both
 * copy operations throw NotImplementedException.
 */
using System;
using Tormera.Communications;

namespace Tormera.Devices.DataCollection.Common
{
    public class NullDeviceSettings : DeviceSettingsBase
    {
        protected override bool SetSingleValue(string name, string newValue)
        {
            return false;
        }

        public override bool CopySettingsFrom(object settings)
        {
            throw new NotImplementedException();
        }

        public override bool CopySettingsTo(object destination)
        {
            throw new NotImplementedException();
        }
    }
}
