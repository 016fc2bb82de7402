using System.IO;

namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The value of a setup object: Read takes the value bytes from the recorder, Write gives them
    /// back in the same form.
    /// </summary>
    public interface IAdrObjectBlock
    {
        void Read(byte[] data, int length);
        void Write(Stream stream);
    }
}
