/*
 * An in-memory stream that records each Write as a separate byte array and never returns data from
 * Read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Tormera.Devices.DataCollection.Common
{
    public class LoggingStream : Stream
    {
        public readonly List<byte[]> MessagesSent = new List<byte[]>(); 
        public override void Flush()
        {
            // Do nothing
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Position is not changed, and 0 is returned whatever the offset.
            return 0;
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning 0 means end of stream to any reader, so reading code sees no input.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Do nothing (return no data read)
            return 0;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Copies only the written range, so later reuse of the caller's buffer cannot change
            // what was recorded; e.g. Write(buf, 2, 3) stores buf[2], buf[3] and buf[4].
            var copyPartOfTheData = new byte[count];
            Array.Copy(buffer, offset, copyPartOfTheData, 0, count);
            MessagesSent.Add(copyPartOfTheData);
        }

        public override bool CanRead
        {
            get { return true; }
        }
        public override bool CanSeek
        {
            get { return true; }
        }
        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return 0; }
        }

        public override long Position { get; set; }
    }
}
