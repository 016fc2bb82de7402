/*
 * Factory delegate that builds a new command; command factories store these as registration
 * entries.
 */
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Common
{
    public delegate ITormeraCommand CreateCommand();
}
