using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;
using Tormera.Protocol;

namespace Tormera.Devices.DataCollection.EventRecorder
{
    /// <summary>
    /// Splits raw serial data into sensor event messages, which go to OnSensorEvent, and all other
    /// bytes, which go to UnprocessedData in the order received.
    /// </summary>
    public class EventRecorderSensorEventListener : IProtocolListener2
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(EventRecorderSensorEventListener));
        readonly VerboseDump _verboseDump = new VerboseDump("EventRecorderSensorEventListener Received Data : {0}");
        /// <summary>
        /// Index of the first hex byte in a tail too short to test; those bytes are held back in
        /// case the rest of a message arrives later.
        /// </summary>
        int _possibleMessageStart = -1;

        // Regex to match an event message beginning with hex number followed by sensor letter followed by timestamp. For example: 0FA_12:34:56.781234
        static readonly Regex SensorEventRegex =
        new Regex("[0-9A-F]{2}[^v]_[0-9]{2}:[0-9]{2}:[0-9]{2}\\.[0-9]{6}");

        /// <summary>
        /// Length of the fixed head matched by SensorEventRegex, such as "0FA_12:34:56.781234" with
        /// 19 characters.
        /// </summary>
        private const int EventMessageLength = 19;

        int _messageStart = -1;
        int _messageEnd = -1;
        byte[] _dataToProcess = new byte[0];

        public void ProcessData(byte[] newData)
        {
            _verboseDump.Dump(newData);
            // Leftover bytes from earlier calls are kept in front, so a message split across reads
            // is still found.
            _dataToProcess = _dataToProcess.Concat(newData).ToArray();

            LocateEventMessage(_dataToProcess);

            do
            {
                // No start of an event message found, so write out remaining data
                if (_messageStart < 0)
                {
                    // If possible message start is set, then need to hold off sending until all data sent
                    var dataLength = (_possibleMessageStart > -1) ? _possibleMessageStart : _dataToProcess.Length;
                    SendAsNotProcessed(dataLength);
                    break;
                }

                // Start of event message not found at newData[0]
                if (_messageStart > 0)
                {
                    SendAsNotProcessed(_messageStart);
                    // After the leading bytes are passed on, the message end is shifted so it
                    // stays relative to the new buffer start.
                    _messageEnd -= _messageStart;
                    _messageStart = 0;
                }

                // Start of an event message found. So call OnSensorEvent for the message.
                if (_messageStart == 0 && _messageEnd > _messageStart)
                {
                    CallOnSensorEventForCurrentMessage();
                    // The message is dropped up to the newline, which stays in the buffer and is
                    // passed on later as unprocessed data.
                    _dataToProcess = _dataToProcess.Skip(_messageEnd).ToArray();
                    LocateEventMessage(_dataToProcess);

                    // Event message not finished so stop processing it
                    if (_messageStart >= 0 && _messageEnd < 0)
                        break;
                }
            }

            // If data left then locate next message, or write it out when there is none
            while (_messageStart != 0);
        }

        private void SendAsNotProcessed(int numberOfBytes)
        {
            if (numberOfBytes <= 0)
                return;

            if (UnprocessedData != null)
            {
                var unprocessed = new byte[numberOfBytes];
                Array.Copy(_dataToProcess, 0, unprocessed, 0, numberOfBytes);
                UnprocessedData(this, GenericEventArgs.CreateFrom(unprocessed));
            }

            // Bytes are removed even when nobody listens to UnprocessedData, so the buffer does
            // not grow.
            _dataToProcess = _dataToProcess.Skip(numberOfBytes).ToArray();
        }


        public event System.EventHandler<EventArgs<byte[]>> UnprocessedData;
        public System.Action<EventRecorderSensorEventInfo> OnSensorEvent { get; set; }

        private void CallOnSensorEventForCurrentMessage()
        {
            if (OnSensorEvent != null)
            {
                // The first two ASCII hex characters give the event id; for example "0F" gives 15.
                var eventId = Convert.ToInt32(Encoding.ASCII.GetString(_dataToProcess.Take(2).ToArray()), 16);
                _logger.DebugFormat("Saw sensor event: {0:X2}", eventId);
                OnSensorEvent(new EventRecorderSensorEventInfo(eventId));
            }
        }

        /// <summary>
        /// Sets _messageStart and _messageEnd to -1 unless a message head is found; _messageEnd
        /// stays -1 until the newline after the head has arrived.
        /// </summary>
        private void LocateEventMessage(byte[] data)
        {
            int dataIndex = 0;
            _messageStart = -1;
            _messageEnd = -1;

            
            while (dataIndex < data.Length)
            {
                _possibleMessageStart = -1;

                // If possible event message start found then it may begin mid-message
                while (dataIndex < data.Length && !data[dataIndex].IsHexCharacter())
                {
                    dataIndex++;
                }
                if (dataIndex < data.Length)
                {
                    _possibleMessageStart = dataIndex;
                }
                // Fewer than 20 bytes remaining means the head cannot be tested yet, so scanning
                // stops and the tail is held.
                if (data.Length <= dataIndex + EventMessageLength)
                {
                    break;
                }

                // No message found so increment to next byte
                if (!SensorEventRegex.IsMatch(
                    Encoding.ASCII.GetString(data.Skip(dataIndex).Take(EventMessageLength).ToArray())))
                {
                    dataIndex++;
                }
                else
                {
                    // Message viable but may be incomplete at the end of received data
                    // Find start and end of message
                    _messageStart = dataIndex;
                    // The newline is searched only after the 19-character head, so digits in the
                    // head are not taken for the end.
                    for (var i = dataIndex + EventMessageLength; i < data.Length; i++)
                    {
                        if (data[i] == Convert.ToByte('\n'))
                        {
                            _messageEnd = i;
                            break;
                        }
                    }
                    break;
                }
            }
        }
    }
}
