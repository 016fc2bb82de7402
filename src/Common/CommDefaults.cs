/*
 * Default communication settings held as enum values: a timeout of six and two retries.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public enum CommDefaults
    {
        Timeout = 6,
        Retries = 2,
    }
}
