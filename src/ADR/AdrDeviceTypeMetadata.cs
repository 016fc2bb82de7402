/*
 * Registers the "Tormera ADR" device type, pairing AdrDevice with stream-based channels.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    using Tormera.Communications;
    using Tormera.Communications.Sabre;

    /// <inheritdoc />
    public class AdrDeviceTypeMetadata : GenericDeviceMetadata<AdrDevice, IStreamBasedChannel>
    {
        /// <inheritdoc />
        public AdrDeviceTypeMetadata() : base("Tormera ADR")
        {
        }

        /// <inheritdoc />
        protected override bool AdditionalChannelValidation(IStreamBasedChannel channel)
        {
            // Rejects Sabre USB channels; every other stream-based channel passes this check.
            return !(channel is SabreUsbChannel);
        }
    }
}
