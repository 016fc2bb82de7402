/*
 * Turns the numeric direction set through Direction into its text code.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public interface IDirectionCodeLookup
    {
        int Direction { get; set; }
        string GetDirectionCode();
    }
}
