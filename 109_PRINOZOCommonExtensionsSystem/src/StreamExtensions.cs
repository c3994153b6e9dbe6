/*
 * Stream helpers for reading all remaining bytes into an array, decoding the rest of a stream as
 * UTF-8, rewinding, and creating readers and writers that default to UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.Common.Extensions.System
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Upper bound on the read buffer, whatever streamLength is passed.
        /// </summary>
        private const int BufferSize = 65535;

        public static byte[] ReadAllBytes(this Stream input, int streamLength = BufferSize)
        {
            // streamLength only sets the initial capacity and the buffer size; longer streams are
            // still read to the end. A streamLength of 0 makes a zero-length buffer, so Read
            // returns 0 at once and nothing is read.
            var result = new List<byte>(streamLength);
            var buffer = new byte[Math.Min(BufferSize, streamLength)];

            int readLength;
            // Read returning 0 marks the end of the stream. Reading starts at the current
            // position, not at 0.
            while ((readLength = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                result.AddRange(buffer.Take(readLength));
            }

            return result.ToArray();
        }

        public static async Task<byte[]> ReadAllBytesAsync(this Stream input, CancellationToken cancellationToken = default, int streamLength = BufferSize)
        {
            var result = new List<byte>(streamLength);
            var buffer = new byte[Math.Min(BufferSize, streamLength)];

            int readLength;
            while ((readLength = await input.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                result.AddRange(buffer.Take(readLength));
            }

            return result.ToArray();
        }

        public static string Utf8ToString(this Stream stream)
        {
            // leaveOpen is true, so disposing the reader leaves the caller's stream open. A byte
            // order mark, if present, overrides UTF-8.
            using var reader = stream.CreateStreamReader(Encoding.UTF8, true, 1024, true);
            return reader.ReadToEnd();
        }

        public static T ResetPosition<T>(this T stream)
            where T : Stream
        {
            // Setting Position throws NotSupportedException on streams that cannot seek.
            stream.Position = 0;
            return stream;
        }

        public static StreamReader CreateStreamReader(this Stream stream, Encoding? encoding = null, bool detectEncodingFromByteOrderMarks = true, int bufferSize = 1024, bool leaveOpen = false)
        {
            return new StreamReader(stream, encoding ?? Encoding.UTF8, detectEncodingFromByteOrderMarks, bufferSize, leaveOpen);
        }

        public static StreamWriter CreateStreamWriter(this Stream stream, Encoding? encoding = null, int bufferSize = 1024, bool leaveOpen = false)
        {
            return new StreamWriter(stream, encoding ?? Encoding.UTF8, bufferSize, leaveOpen);
        }
    }
}
