namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// States of a request and reply cycle. NoResponseRetryPending is separate from NoResponse, so
    /// a retry can still be told apart from a final failure.
    /// </summary>
    public enum ADRTaskState
    {
        /// <summary>Initial State</summary>
        Initializing,
        /// <summary>Awaiting response</summary>
        WaitingForResponse,
        /// <summary>response received</summary>
        ResponseReceived,
        /// <summary>negack received</summary>
        NegackReceived,
        /// <summary>no response, automatic retry pending</summary>
        NoResponseRetryPending,
        /// <summary>no response</summary>
        NoResponse,
        /// <summary>canceled</summary>
        Canceled
    }
}
