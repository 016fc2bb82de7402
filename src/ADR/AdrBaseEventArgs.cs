using System;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Common event args for DMT events
    /// </summary>
    public abstract class AdrBaseEventArgs : EventArgs
    {
        /// <summary>
        /// Optional com port ID indicating the port associated with the event
        /// </summary>
        public long ComId { get; protected internal set; }
    }
}
