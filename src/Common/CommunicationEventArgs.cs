/*
 * Base event data holding a 64-bit communication id, which is set once at construction.
 */
using System;

namespace Tormera.Devices.DataCollection.Common
{
    public class CommunicationEventArgs : EventArgs
    {
        public CommunicationEventArgs(Int64 commId)
        {
            CommId = commId;
        }

        public Int64 CommId { get; }
    }
}
