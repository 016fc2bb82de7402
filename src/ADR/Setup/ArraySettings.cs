/*
 * Gives typed access to the array settings objects: the active array count kept in the first byte
 * of the raw array information block, a table of array details, and a table of per-array raw
 * sensor mappings. CreateObject supplies the table types for those two ids. Other ids, including
 * the array information, come from the base collection, and the ArrayInformation cast needs that
 * object to be a RawObjectBlock.
 */
namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The array settings: the number of active arrays (the first byte of the array information),
    /// each array's details and each array's sensor mapping, numbered from 1.
    /// </summary>
    public class ArraySettings : SetupObjectCollection<ArraySettingsIdentifier>
    {
        public byte ActiveArrayCount
        {
            get
            {
                var information = ArrayInformation.Data;
                // An empty information block reads as zero active arrays.
                return information.Length > 0 ? information[0] : (byte) 0;
            }
            set
            {
                // The rest of the array information is kept as it is.
                var information = (byte[]) ArrayInformation.Data.Clone();
                // An empty block grows to one byte; setting 3 gives {3} from empty and {3, 9, 9}
                // from {2, 9, 9}.
                if (information.Length == 0) information = new byte[1];
                information[0] = value;
                ArrayInformation.Data = information;
            }
        }

        public SetupObjectTable<ArrayDetails> ArrayDetails => (SetupObjectTable<ArrayDetails>) this[ArraySettingsIdentifier.Arrays];

        public SetupObjectTable<RawObjectBlock> ArraySensorMappingTable => (SetupObjectTable<RawObjectBlock>) this[ArraySettingsIdentifier.ArraySensorIdMapping];

        private RawObjectBlock ArrayInformation => (RawObjectBlock) this[ArraySettingsIdentifier.ArrayInformation];

        protected override IAdrObjectBlock CreateObject(ArraySettingsIdentifier key)
        {
            switch (key)
            {
                case ArraySettingsIdentifier.Arrays:
                    return new SetupObjectTable<ArrayDetails>();
                case ArraySettingsIdentifier.ArraySensorIdMapping:
                    return new SetupObjectTable<RawObjectBlock>();
                default:
                    return base.CreateObject(key);
            }
        }

        protected override string NameOf(ArraySettingsIdentifier key)
        {
            switch (key)
            {
                case ArraySettingsIdentifier.Arrays:
                    return nameof(ArrayDetails);
                case ArraySettingsIdentifier.ArraySensorIdMapping:
                    return nameof(ArraySensorMappingTable);
                default:
                    return base.NameOf(key);
            }
        }
    }
}
