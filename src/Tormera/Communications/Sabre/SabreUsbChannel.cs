/*
 * Opens the serial port named by Name and offers its single base stream as both the reply input
 * and the request output, raising AfterOpen once connected. Close drops the port, so a later Open
 * makes a new one.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace Tormera.Communications.Sabre
{
    /// <summary>
    /// A Sabre on USB, which shows as a serial port; Name is the port's name, such as COM3.
    /// </summary>
    public class SabreUsbChannel : IStreamBasedChannel
    {
        private SerialPort _port;

        public string Name { get; set; }
        public IChannelSettings Settings { get; set; }
        public ChannelState ConnectionState { get; private set; }
        public event EventHandler AfterOpen;

        /// <summary>
        /// Input and Output are null before Open and after Close.
        /// </summary>
        public Stream Input => _port?.BaseStream;
        public Stream Output => _port?.BaseStream;

        public bool Open()
        {
            ConnectionState = ChannelState.Connecting;
            // Only the port name is given, so speed and framing stay at SerialPort's defaults. If
            // the port fails to open, the exception leaves this method with ConnectionState still
            // Connecting.
            _port = new SerialPort(Name);
            _port.Open();
            ConnectionState = ChannelState.Connected;
            AfterOpen?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool Close()
        {
            ConnectionState = ChannelState.Disconnecting;
            _port?.Close();
            _port = null;
            ConnectionState = ChannelState.Closed;
            return true;
        }
    }
}
