using System.IO;

namespace Tormera.Common.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Up to count bytes from offset; fewer at the end of the stream, none past it.
        /// </summary>
        public static byte[] ReadBlock(this Stream stream, long offset, int count)
        {
            var block = new byte[count];
            stream.Seek(offset, SeekOrigin.Begin);
            var total = 0;
            int read;
            while (total < count && (read = stream.Read(block, total, count - total)) > 0)
            {
                total += read;
            }

            if (total == count) return block;
            var shorter = new byte[total];
            System.Array.Copy(block, shorter, total);
            return shorter;
        }
    }
}
