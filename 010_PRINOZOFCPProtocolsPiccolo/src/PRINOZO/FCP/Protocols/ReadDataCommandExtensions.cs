using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Extension methods for the ReadDataCommand.
    /// </summary>
    public static class ReadDataCommandExtensions
    {
        /// <summary>
        /// Performs read requests in a segmented fashion, ensuring that the provided size is a
        /// multiple of the wordsize.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <param name="memory">The source memory.</param>
        /// <param name="sourceOffsetWords">The source memory offset, in words.</param>
        /// <param name="length">The amount of data to read, in words.</param>
        /// <param name="segmentationSize">The size, in bytes, of the read size.</param>
        /// <param name="wordSize">The size, in bytes, of a word for the active protocol.</param>
        /// <param name="deviceQueue">The device queue to use.</param>
        /// <returns>The segmented response.</returns>
        public static byte[] SegmentedRead(this IReadDataCommand cmd, MemoryIdentifier memory, int sourceOffsetWords, int length, int segmentationSize, ushort wordSize, ITaskQueue deviceQueue)
        {
            // Blocks the calling thread until the queued read finishes.
            return SegmentedReadAsync(cmd, memory, sourceOffsetWords, length, segmentationSize, wordSize, deviceQueue).AwaitSynchronously();
        }

        /// <summary>
        /// Performs read requests in a segmented fashion, ensuring that the provided size is a
        /// multiple of the wordsize.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <param name="memory">The source memory.</param>
        /// <param name="sourceOffsetWords">The source memory offset, in words.</param>
        /// <param name="length">The amount of data to read, in words.</param>
        /// <param name="segmentationSize">The size, in bytes, of the read size.</param>
        /// <param name="wordSize">The size, in bytes, of a word for the active protocol.</param>
        /// <param name="deviceQueue">The device queue to use.</param>
        /// <returns>The segmented response.</returns>
        public static Task<byte[]> SegmentedReadAsync(this IReadDataCommand cmd, MemoryIdentifier memory, int sourceOffsetWords, int length, int segmentationSize, ushort wordSize, ITaskQueue deviceQueue)
        {
            // Checked first, because GreatestModuloN and the word-offset division below both
            // depend on wordSize.
            if (wordSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(wordSize));
            }

            // Rounds the segment size down to a whole number of words, for example 250 bytes with
            // 4-byte words gives 248, so no read splits a word.
            segmentationSize = segmentationSize.GreatestModuloN(wordSize);

            // The start is converted from words to bytes, but length is passed as-is, so it is
            // taken as the range's byte count.
            var segments = new AddressRange(sourceOffsetWords * wordSize, length).SplitIntoSegments(segmentationSize);

            // All segment reads run as one queued task, so other work on the device queue cannot
            // interleave between them.
            return deviceQueue.RunTaskAsync(() =>
            {
                // Capacity is only a hint; the result holds whatever each read returns.
                var result = new List<byte>(length);
                foreach (var seg in segments)
                {
                    // Each segment's byte start is turned back into a word offset; because
                    // segments are word multiples, the division is exact.
                    var packet = cmd.Read(memory, seg.ByteIndex / wordSize, seg.ByteCount);
                    result.AddRange(packet);
                }

                return result.ToArray(result.Count);
            });
        }

        /// <summary>
        /// Syncrhonous method for reading raw data from a Piccolo file memory bank.
        /// </summary>
        /// <param name="readCommand">The read data command to use.</param>
        /// <param name="memoryBank">The target memory bank.</param>
        /// <param name="rangeToRead">The byte range to be read from.</param>
        /// <param name="wordSizeInBytes">The size of words in bytes.</param>
        /// <returns>A buffer segment containing the read range and associated data.</returns>
        /// <exception cref="ArgumentNullException">When any argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">When wordSizeInBytes is less than 1.</exception>
        public static BufferSegment Read(this IReadDataCommand readCommand, MemoryIdentifier memoryBank, AddressRange rangeToRead, int wordSizeInBytes)
        {
            return ReadAsync(readCommand, memoryBank, rangeToRead, wordSizeInBytes)
                .AwaitSynchronously();
        }

        /// <summary>
        /// Asynchronous method for reading raw data from a Piccolo file memory bank.
        /// </summary>
        /// <param name="readCommand">The read data command to use.</param>
        /// <param name="memoryBank">The target memory bank.</param>
        /// <param name="rangeToRead">The byte range to be read from.</param>
        /// <param name="wordSizeInBytes">The size of words in bytes.</param>
        /// <returns>A task that can be awaited for complete success.</returns>
        /// <exception cref="ArgumentNullException">When any argument is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">When wordSizeInBytes is less than 1.</exception>
        public static async Task<BufferSegment> ReadAsync(this IReadDataCommand readCommand, MemoryIdentifier memoryBank, AddressRange rangeToRead, int wordSizeInBytes)
        {
            readCommand.ThrowIfNull(nameof(readCommand));
            rangeToRead.ThrowIfNull(nameof(rangeToRead));
            wordSizeInBytes.ThrowIfLessThan(nameof(wordSizeInBytes), 1);
            // The start address is converted to words with integer division, so a byte index that
            // is not word-aligned is rounded down.
            var rawBytesResponse = await readCommand.ReadAsync(memoryBank, rangeToRead.ByteIndex / wordSizeInBytes, rangeToRead.ByteCount).ConfigureAwait(false);
            // The buffer is tagged with the requested range, not a word-aligned one.
            return new BufferSegment(rangeToRead, rawBytesResponse);
        }
    }
}
