/*
 * Records which fields go into each vehicle record as bits of one 32-bit mask. Each property reads
 * or flips its own bit, and bits 0 to 18 follow the order of the record. Changing one bit raises
 * Changed under that property's name. Read replaces the whole mask and raises Changed with a null
 * name.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The fields the recorder puts in each vehicle record of the monitor output. Encoded as a
    /// 4-byte little-endian mask, one bit per field in record order from bit 0 (ArrivalDate).
    /// </summary>
    public class VehicleMonitorFilter : SetupObjectBlock
    {
        private uint _mask;

        public bool ArrivalDate { get => Get(0); set => Set(0, value); }
        public bool ArrivalTime { get => Get(1); set => Set(1, value); }
        public bool FlowInformation { get => Get(2); set => Set(2, value); }
        public bool VehicleStatus { get => Get(3); set => Set(3, value); }
        public bool VehicleNumber { get => Get(4); set => Set(4, value); }
        public bool Class { get => Get(5); set => Set(5, value); }
        public bool Headway { get => Get(6); set => Set(6, value); }
        public bool Gap { get => Get(7); set => Set(7, value); }
        public bool Speed { get => Get(8); set => Set(8, value); }
        public bool MagneticLength { get => Get(9); set => Set(9, value); }
        public bool TotalWheelbase { get => Get(10); set => Set(10, value); }
        public bool RoadTemperature { get => Get(11); set => Set(11, value); }
        public bool GrossWeight { get => Get(12); set => Set(12, value); }
        public bool Nax { get => Get(13); set => Set(13, value); }
        public bool AxleGroupCount { get => Get(14); set => Set(14, value); }
        public bool IndividualWheelbases { get => Get(15); set => Set(15, value); }
        public bool FirstAxleWeight { get => Get(16); set => Set(16, value); }
        public bool AllAxleWeights { get => Get(17); set => Set(17, value); }
        /// <summary>
        /// Bits 19 to 31 have no property here, but they stay in _mask and are written back as they
        /// stand.
        /// </summary>
        public bool ViolationCodes { get => Get(18); set => Set(18, value); }

        private bool Get(int bit)
        {
            return (_mask & (1u << bit)) != 0;
        }

        /// <summary>
        /// name gets the calling property's name, such as Speed, because the property setters call
        /// Set without passing it.
        /// </summary>
        private void Set(int bit, bool value, [CallerMemberName] string name = null)
        {
            // Sets or clears only this bit. For example, setting Speed (bit 8) on a mask of 0x3
            // gives 0x103, and SetValue raises Changed only if the mask actually moved.
            var mask = value ? _mask | (1u << bit) : _mask & ~(1u << bit);
            SetValue(ref _mask, mask, name);
        }

        public override void Read(byte[] data, int length)
        {
            SetValue(ref _mask, data.ToUInt32(0, length), null);
        }

        public override void Write(Stream stream)
        {
            var bytes = new byte[4];
            _mask.CopyToByteArray(bytes, 0);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
