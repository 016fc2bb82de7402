using System;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Class represents a raw event.
    /// </summary>
    public class RawEvent
    {
        /// <summary>
        /// The required event data length.
        /// </summary>
        public const Int32 DataLength = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="RawEvent"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public RawEvent(Byte[] data)
        {
            // Exactly 5 bytes are required: the first byte is the event identifier and the rest is
            // payload. A null array throws NullReferenceException here.
            if (data.Length != DataLength) throw new ArgumentException("Raw event data must be 5 bytes long.");
            Data = data;
        }

        /// <summary>
        /// Gets the event identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public EventIdentifier Id
        {
            get { return (EventIdentifier)Data[0]; }
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public Byte[] Data { get; private set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override String ToString()
        {
            return String.Format("{{RawEvent Type={0}, Data={1}}}", Id, Data.ToHexString());
        }
    }
}
