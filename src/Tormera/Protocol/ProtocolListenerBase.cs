using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using log4net;
using Tormera.Common;

namespace Tormera.Protocol
{
    /// <summary>
    /// Reads InputData on a thread of its own while started by at least one owner, and hands each
    /// read to ProcessRawData. What that returns, such as the start of a message still arriving,
    /// is put in front of the next read. Data read after the last owner stopped is kept and
    /// processed at the next start.
    /// </summary>
    public abstract class ProtocolListenerBase : IProtocolListener, IProtocolListener2
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ProtocolListenerBase));
        private readonly object _lock = new object();
        private readonly HashSet<object> _owners = new HashSet<object>();
        private Thread _reader;
        private byte[] _remainder;
        private byte[] _heldWhileStopped;

        public Stream InputData { get; protected set; }

        /// <summary>
        /// Raised with the bytes that ProcessRawData left undecoded.
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> UnprocessedData;

        public void Start(object owner)
        {
            lock (_lock)
            {
                _owners.Add(owner);
                if (_reader != null || InputData == null) return;
                _reader = new Thread(ReadLoop) { IsBackground = true, Name = GetType().Name };
                _reader.Start();
            }
        }

        public void Stop(object owner)
        {
            lock (_lock)
            {
                _owners.Remove(owner);
            }
        }

        /// <summary>
        /// Processes data handed in rather than read, on the caller's thread.
        /// </summary>
        public void ProcessData(byte[] data)
        {
            lock (_lock)
            {
                Process(data);
            }
        }

        /// <summary>
        /// Passes the data on as unprocessed and keeps nothing.
        /// </summary>
        protected internal virtual byte[] ProcessRawData(byte[] rawData)
        {
            UnprocessedData.Raise(this, GenericEventArgs.CreateFrom(rawData), true);
            return null;
        }

        /// <summary>
        /// Returns once the data already read has been processed and its events raised.
        /// </summary>
        protected void WaitForAsynchronousOperations()
        {
            lock (_lock)
            {
            }
        }

        private void ReadLoop()
        {
            var buffer = new byte[4096];
            lock (_lock)
            {
                if (_heldWhileStopped != null)
                {
                    var held = _heldWhileStopped;
                    _heldWhileStopped = null;
                    Process(held);
                }
            }

            while (true)
            {
                int count;
                try
                {
                    count = InputData.Read(buffer, 0, buffer.Length);
                }
                catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is InvalidOperationException)
                {
                    _logger.Debug("The input stream can no longer be read.", exception);
                    count = 0;
                }

                lock (_lock)
                {
                    if (count <= 0)
                    {
                        _reader = null;
                        return;
                    }

                    var data = new byte[count];
                    Array.Copy(buffer, data, count);
                    if (_owners.Count == 0)
                    {
                        _heldWhileStopped = Join(_heldWhileStopped, data);
                        _reader = null;
                        return;
                    }

                    Process(data);
                }
            }
        }

        private void Process(byte[] data)
        {
            var rawData = Join(_remainder, data);
            _remainder = null;
            try
            {
                _remainder = ProcessRawData(rawData);
            }
            catch (Exception exception)
            {
                _logger.Error("Received data could not be processed and was dropped.", exception);
            }
        }

        private static byte[] Join(byte[] first, byte[] second)
        {
            if (first == null || first.Length == 0) return second;
            var joined = new byte[first.Length + second.Length];
            Array.Copy(first, joined, first.Length);
            Array.Copy(second, 0, joined, first.Length, second.Length);
            return joined;
        }
    }
}
