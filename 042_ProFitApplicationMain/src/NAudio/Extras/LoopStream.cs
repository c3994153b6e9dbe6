/*
 * Wraps a wave stream so that reads wrap back to its start, letting a consumer play the source
 * endlessly. It reports a huge length and says it always has data. Position passes straight
 * through to the source, and disposing the wrapper also disposes the source.
 */
using NAudio.Wave;
using System;

namespace NAudio.Extras
{
    public class LoopStream : WaveStream
    {
        readonly WaveStream sourceStream;

        public LoopStream(WaveStream source)
        {
            this.sourceStream = source;
        }

        public override WaveFormat WaveFormat
        {
            get
            {
                return sourceStream.WaveFormat;
            }
        }

        public override long Length
        {
            get
            {
                return Int64.MaxValue / 32;
            }
        }

        public override long Position
        {
            get
            {
                return sourceStream.Position;
            }
            set
            {
                sourceStream.Position = value;
            }
        }

        public override bool HasData(int count)
        {
            return true;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int totalBytesRead = 0;

            // Keeps reading until count bytes are filled. For example, a 100-byte source at
            // position 90 asked for 30 bytes reads 10, rewinds, then reads 20 from the start.
            while (totalBytesRead < count)
            {
                int bytesRequested = count - totalBytesRead;
                long startPosition = sourceStream.Position;
                int bytesActuallyRead = sourceStream.Read(buffer, offset + totalBytesRead, bytesRequested);
                // Nothing was read even from the start, so the source holds no data to loop.
                if (bytesActuallyRead == 0 && startPosition == 0)
                {
                    break;
                }
                // A short read and a position at or past the end both rewind to zero, so the next
                // pass starts at the beginning.
                if (bytesActuallyRead < bytesRequested)
                {
                    sourceStream.Position = 0;
                }

                if(sourceStream.Position >= sourceStream.Length)
                {
                    sourceStream.Position = 0;
                }

                totalBytesRead += bytesActuallyRead;
            }

            return totalBytesRead;
        }

        protected override void Dispose(bool disposing)
        {
            sourceStream.Dispose();
            base.Dispose(disposing);
        }
    }
}
