// Stand-in for the serial line to a recorder: a stream channel whose Output hands each request
// to the stand-in recorder and whose Input carries the recorder's replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Tormera.Communications;

namespace Tormera.Devices.DataCollection.Stubs
{
    /// <summary>
    /// A stream of the line: written and read in order, never sought.
    /// </summary>
    public abstract class LineStream : Stream
    {
        public override void Flush() { }
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }

    /// <summary>
    /// One direction of the line: Write queues bytes, Read blocks until there are some, and gives
    /// 0 (end of stream) once the line is closed and empty.
    /// </summary>
    public class PipeStream : LineStream
    {
        private readonly Queue<byte> _bytes = new Queue<byte>();
        private bool _closed;

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_bytes)
            {
                while (_bytes.Count == 0 && !_closed) Monitor.Wait(_bytes);
                var read = 0;
                while (read < count && _bytes.Count > 0) buffer[offset + read++] = _bytes.Dequeue();
                Monitor.PulseAll(_bytes);
                return read;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_bytes)
            {
                for (var i = 0; i < count; i++) _bytes.Enqueue(buffer[offset + i]);
                Monitor.PulseAll(_bytes);
            }
        }

        /// <summary>
        /// Waits until the reader has taken everything written so far.
        /// </summary>
        public void WaitUntilRead()
        {
            var deadline = DateTime.UtcNow.AddSeconds(5);
            lock (_bytes)
            {
                while (_bytes.Count > 0 && !_closed && DateTime.UtcNow < deadline) Monitor.Wait(_bytes, 100);
            }
        }

        public void CloseLine()
        {
            lock (_bytes)
            {
                _closed = true;
                Monitor.PulseAll(_bytes);
            }
        }

    }

    /// <summary>
    /// The device side of Output: every write goes to the recorder as it is made.
    /// </summary>
    internal class RequestStream : LineStream
    {
        private readonly Action<byte[]> _receive;

        public RequestStream(Action<byte[]> receive)
        {
            _receive = receive;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            _receive(data);
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override bool CanRead => false;
    }

    /// <summary>
    /// The line between the library and a stand-in recorder.
    /// </summary>
    public class StubChannel : IStreamBasedChannel
    {
        public StubChannel(Action<byte[]> toRecorder)
        {
            Output = new RequestStream(toRecorder);
        }

        public PipeStream Replies { get; } = new PipeStream();
        public string Name { get; set; } = "stand-in line";
        public IChannelSettings Settings { get; set; } = new RS232ChannelSettings { MessageRetries = 2, MessageTimeout = 1 };
        public ChannelState ConnectionState { get; private set; }
        public event EventHandler AfterOpen;
        public Stream Input => Replies;
        public Stream Output { get; }

        public bool Open()
        {
            ConnectionState = ChannelState.Connected;
            AfterOpen?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool Close()
        {
            ConnectionState = ChannelState.Closed;
            Replies.CloseLine();
            return true;
        }
    }
}
