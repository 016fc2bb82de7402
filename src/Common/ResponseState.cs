/*
 * Outcome of a request: acknowledged, negatively acknowledged, or no response.
 */
namespace Tormera.Devices.DataCollection.Common
{
    public enum ResponseState { Ack, Negack, NoResponse }
}
