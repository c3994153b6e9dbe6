/*
 * Adapts the SSI read, write, sparse-write and fitting-session commands to the program's memory
 * model. The read and write helpers turn a byte-based AddressRange into the word offset the
 * commands take by dividing the start byte by the word size, and pass the byte count unchanged.
 * Sparse writes flatten buffer segments into per-byte address/value pairs. Each synchronous method
 * only wraps its async counterpart through AwaitSynchronously.
 */
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public static class ReadAndVerifyDataCommandExtensions
    {
        public static BufferSegment Read(this IReadAndVerifyDataCommand readAndVerifyCommand, MemoryIdentifier memoryBank, AddressRange rangeToRead, int wordSizeInBytes)
        {
            return ReadAsync(readAndVerifyCommand, memoryBank, rangeToRead, wordSizeInBytes).AwaitSynchronously();
        }

        public static async Task<BufferSegment> ReadAsync(this IReadAndVerifyDataCommand readAndVerifyCommand, MemoryIdentifier memoryBank, AddressRange rangeToRead, int wordSizeInBytes)
        {
            rangeToRead.ThrowIfNull(nameof(rangeToRead));
            readAndVerifyCommand.ThrowIfNull(nameof(readAndVerifyCommand));
            // A word size below 1 is rejected here, which also keeps the division on the next line
            // from dividing by zero.
            wordSizeInBytes.ThrowIfLessThan(nameof(wordSizeInBytes), 1);
            // Example: a range starting at byte 10 with 6 bytes and 2-byte words is requested as
            // word offset 5 with a count of 6 bytes.
            var data = await readAndVerifyCommand.ReadAsync(memoryBank, rangeToRead.ByteIndex / wordSizeInBytes, rangeToRead.ByteCount).ConfigureAwait(false);
            // The returned segment keeps the requested range as its location, so callers address
            // the data by byte, not by word.
            return new BufferSegment(rangeToRead, data, false);
        }
    }

    public static class SetFittingSessionStatusCommandExtensions
    {
        public static void DeactivateFittingSession(this ISetFittingSessionStatusCommand setFittingSessionStatusCommand)
        {
            DeactivateFittingSessionAsync(setFittingSessionStatusCommand).AwaitSynchronously();
        }

        public static async Task DeactivateFittingSessionAsync(this ISetFittingSessionStatusCommand setFittingSessionStatusCommand)
        {
            // Deactivation is expressed as setting the session type to None, the same value
            // IsFittingSessionActive treats as inactive.
            await setFittingSessionStatusCommand.SetFittingSessionAsync(FittingSessionType.None).ConfigureAwait(false);
        }

        public static bool IsFittingSessionActive(this ISetFittingSessionStatusCommand setFittingSessionStatusCommand)
        {
            return setFittingSessionStatusCommand.FittingSessionType != FittingSessionType.None;
        }
    }

    public static class SparseWriteCommandExtensions
    {
        public static void SparseWrite(this ISparseWriteCommand sparseWriteCommand, MemoryIdentifier targetMemory, BufferSegmentCollection bufferSegments)
        {
            if (sparseWriteCommand == null)
            {
                throw new System.ArgumentNullException(nameof(sparseWriteCommand));
            }
            if (targetMemory == null)
            {
                throw new System.ArgumentNullException(nameof(targetMemory));
            }
            if (bufferSegments == null)
            {
                throw new System.ArgumentNullException(nameof(bufferSegments));
            }
            // SelectMany concatenates the pairs of all segments in collection order, and LINQ
            // defers building them until the command enumerates the sequence.
            sparseWriteCommand.SparseWrite(targetMemory, bufferSegments.SelectMany(GetAddressBytePairs));
        }

        private static System.Collections.Generic.IEnumerable<AddressBytePair> GetAddressBytePairs(IBufferSegment bufferSegment)
        {
            // Each byte becomes one pair at its absolute address: a segment at byte 100 holding 3
            // bytes yields (100, Data[0]), (101, Data[1]) and (102, Data[2]).
            return System.Linq.Enumerable.Range(0, bufferSegment.Location.ByteCount).Select(index => new AddressBytePair(bufferSegment.Location.ByteIndex + index, bufferSegment.Data[index]));
        }
    }

    public static class WriteAndVerifyDataCommandExtensions
    {
        public static void Write(this IWriteAndVerifyDataCommand writeAndVerifyCommand, MemoryIdentifier targetMemory, IBufferSegment bufferSegment, int wordSizeInBytes)
        {
            WriteAsync(writeAndVerifyCommand, targetMemory, bufferSegment, wordSizeInBytes).AwaitSynchronously();
        }

        public static async Task WriteAsync(this IWriteAndVerifyDataCommand writeAndVerifyCommand, MemoryIdentifier targetMemory, IBufferSegment bufferSegment, int wordSizeInBytes)
        {
            bufferSegment.ThrowIfNull(nameof(bufferSegment));
            writeAndVerifyCommand.ThrowIfNull(nameof(writeAndVerifyCommand));
            wordSizeInBytes.ThrowIfLessThan(nameof(wordSizeInBytes), 1);
            await writeAndVerifyCommand.WriteAsync(bufferSegment.Data, targetMemory, bufferSegment.Location.ByteIndex / wordSizeInBytes).ConfigureAwait(false);
        }
    }
}
