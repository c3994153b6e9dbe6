/*
 * Writes byte data to device memory through an IWriteDataCommand, either split into word-sized
 * segments or as one buffer segment. The writes always run on the given device task queue, and the
 * synchronous variants block on the async ones.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols
{
    public static class WriteDataCommandExtensions
    {
        public static void SegmentedWrite(this IWriteDataCommand cmd, byte[] buffer, MemoryIdentifier memory, int offset, int segmentationSize, ushort wordSize, ITaskQueue deviceQueue)
        {
            SegmentedWriteAsync(cmd, buffer, memory, offset, segmentationSize, wordSize, deviceQueue).AwaitSynchronously();
        }

        public static Task SegmentedWriteAsync(this IWriteDataCommand cmd, byte[] buffer, MemoryIdentifier memory, int offset, int segmentationSize, ushort wordSize, ITaskQueue deviceQueue)
        {
            // Checked before wordSize is used to adjust the segment size and as a divisor in the
            // loop.
            if (wordSize == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(wordSize));
            }

            segmentationSize = segmentationSize.GreatestModuloN(wordSize);

            // A size of zero or less would make transferSize zero or negative, and the loop could
            // not advance, so it is rejected before anything is queued.
            if (segmentationSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(segmentationSize));
            }

            return deviceQueue.RunTaskAsync(() =>
            {
                // An empty buffer skips the loop entirely, so the queued task performs no write.
                int bufferOffset = 0;
                int offsetInMemory = offset;
                // Example with segmentationSize 4 after adjustment and wordSize 2: a 10-byte
                // buffer is written as chunks of 4, 4 and 2 bytes at memory offsets offset, offset
                // + 2 and offset + 4, because memory offsets count words, not bytes.
                while (bufferOffset < buffer.Length)
                {
                    int transferSize = Math.Min(buffer.Length - bufferOffset, segmentationSize);

                    // Each chunk is a fresh copy, so cmd.Write never receives the caller's buffer
                    // itself.
                    var chunk = new byte[transferSize];
                    Array.Copy(buffer, bufferOffset, chunk, 0, transferSize);
                    cmd.Write(chunk, memory, offsetInMemory);

                    bufferOffset += transferSize;
                    offsetInMemory += transferSize / wordSize;
                }
            });
        }

        public static void Write(this IWriteDataCommand writeCommand, MemoryIdentifier targetMemory, IBufferSegment bufferSegment, int wordSizeInBytes, ITaskQueue deviceQueue)
        {
            WriteAsync(writeCommand, targetMemory, bufferSegment, wordSizeInBytes, deviceQueue).AwaitSynchronously();
        }

        public static Task WriteAsync(this IWriteDataCommand writeCommand, MemoryIdentifier targetMemory, IBufferSegment bufferSegment, int wordSizeInBytes, ITaskQueue deviceQueue)
        {
            writeCommand.ThrowIfNull(nameof(writeCommand));
            bufferSegment.ThrowIfNull(nameof(bufferSegment));
            wordSizeInBytes.ThrowIfLessThan(nameof(wordSizeInBytes), 1);
            // The byte index is turned into a word index by integer division; for example, byte
            // index 12 with 4-byte words gives word 3.
            return deviceQueue.RunTaskAsync(() => writeCommand.Write(bufferSegment.Data, targetMemory, bufferSegment.Location.ByteIndex / wordSizeInBytes));
        }
    }
}
