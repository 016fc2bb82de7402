/*
 * Pairs a sensor array type with the largest number of instances allowed for it. Both values are
 * fixed when the object is constructed.
 */
using Tormera.Data.Binary;

namespace Tormera.Devices.DataCollection.Common
{
    public class AvailableArrayEntry
    {
        public AvailableArrayEntry(ADRSensorArrayType arrayType, int maximumInstances)
        {
            ArrayType = arrayType;
            MaximumSupported = maximumInstances;
        }

        public ADRSensorArrayType ArrayType { get; private set; }

        public int MaximumSupported { get; private set; }
    }
}
