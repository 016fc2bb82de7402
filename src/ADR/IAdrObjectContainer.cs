/*
 * Internal wrapper around another setup object that can also return its id as a chosen enum type.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    internal interface IAdrObjectContainer : IAdrObject
    {
        IAdrObject Inner { get; }
        TEnum IdAs<TEnum>();
    }
}
