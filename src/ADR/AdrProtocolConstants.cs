/*
 * Fixed byte offsets and size limits for ADR protocol messages; header fields sit at set positions
 * and the data begins at offset six.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public static class AdrProtocolConstants
    {
        public const int MinimumMessageLength = 8;
        public const int CommandCharOffset = 1;
        public const int MessageLengthOffset = 2;
        public const int MessageCommunicationIdOffset = 4;
        public const int MessageDataOffset = 6;
        public const int MaximumMessagelength = 4096;
    }
}
