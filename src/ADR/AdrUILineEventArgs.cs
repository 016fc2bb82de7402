namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Event args for UI Line Data Transfer
    /// </summary>
    public class AdrUILineEventArgs : AdrBaseEventArgs
    {
        /// <summary>
        /// One line of display text from the recorder, tagged with its communication id and line
        /// number.
        /// </summary>
        public AdrUILineEventArgs(long comId, int lineNumber, string lineText)
        {
            ComId = comId;
            LineText = lineText;
            LineNumber = lineNumber;
        }

        public string LineText { get; private set; }
        public int LineNumber { get; private set; }
    }
}
