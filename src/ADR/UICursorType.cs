/*
 * Cursor shapes for the ADR screen: none, block or underscore, numbered zero to two.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public enum UICursorType
    {
        None,Block,Underscore
    }
}
