/*
 * Adds a message type string to the communication id inherited from CommunicationEventArgs.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public class BadMessageEventArgs : CommunicationEventArgs
    {
        public BadMessageEventArgs(long commId, string messageType) : base(commId)
        {
            MessageType = messageType;
        }

        public string MessageType { get; }
    }
}
