/*
 * A setup value that encodes its id and value to bytes for sending and decodes received bytes back
 * into a value.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public interface IAdrObject
    {
        byte[] GetEncodedValue();
        byte[] GetEncodedId();
        string GetId();
        void DecodeValue(byte[] data);
    }
}
