/*
 * Internal command that reports progress and can run nested under a parent protocol task.
 */
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    internal interface IAdrGetBoardsFitted : ITormeraCommand, IProgressProvider
    {
        ITormeraCommand ParentProtocolTask { get; set; }
    }
}
