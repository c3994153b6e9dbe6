/*
 * Writes whole words into simulated banks kept in a dictionary keyed by memory identifier, using
 * the same word-to-byte conversion as the array-backed read command. Properties, bank presence,
 * offset range, word size, word alignment and bounds are all checked before any byte is copied, so
 * a rejected write leaves the bank unchanged. WriteAsync runs the synchronous write and returns an
 * already completed task. MemoryProperties has no initializer and must be assigned before writing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class ArrayBackedWriteDataCommand : IWriteDataCommand, ICanEstimateCommandExecutionOverhead, IWriteAndVerifyDataCommand
    {
        public Dictionary<MemoryIdentifier, SimulatedMemoryBank> MemoryBankDictionary = new Dictionary<MemoryIdentifier, SimulatedMemoryBank>();
        public IDictionary<MemoryIdentifier, MemoryProperties> MemoryProperties;

        /// <summary>
        /// Built through the implicit conversion from byte[], so it starts as a bank with total
        /// size 0 and offset 0.
        /// </summary>
        public SimulatedMemoryBank MemoryBankData = new byte[0];

        public void Write(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            if (!MemoryProperties.ContainsKey(memory))
            {
                throw new InvalidOperationException("Invalid memory provided to be written. Property information does not exist for memory: " + memory.Name);
            }

            var memoryProperties = MemoryProperties[memory];

            if (!MemoryBankDictionary.ContainsKey(memory))
            {
                throw new InvalidOperationException("Invalid memory provided to be read. Property information does not exist for memory: " + memory.Name);
            }
            // The word offset must fit in 0 to 0xffffff, the largest value of 24 bits.
            if (targetWordOffset > 0xffffff || targetWordOffset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(targetWordOffset));
            }

            // This check comes before the modulo below, which would throw DivideByZeroException
            // for a word size of zero.
            if (memoryProperties.WordSizeInBytes == 0)
            {
                throw new InvalidOperationException("Bank word size must not be zero");
            }
            // For example, 6 bytes into a bank with 4-byte words is rejected, while 8 bytes is
            // accepted.
            if (buffer.Length % memoryProperties.WordSizeInBytes != 0)
            {
                throw new InvalidOperationException("Write must specify complete words worth of data.");
            }

            var byteOffset = memoryProperties.WordSizeInBytes * targetWordOffset;
            // For example, word size 2 and word offset 5 give byte offset 10, so a 4-byte buffer
            // needs a TotalSize of at least 14.
            if (byteOffset + buffer.Length > MemoryBankDictionary[memory].TotalSize)
            {
                throw new InvalidOperationException("Write must not exceed the length of the backing array.");
            }

            for (var i = 0; i < buffer.Length; i++)
            {
                // Writes go through the bank indexer, which grows the stored window for a nonzero
                // byte outside it and skips zero bytes there, since those already read as zero.
                MemoryBankDictionary[memory][byteOffset + i] = buffer[i];
            }
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            Write(buffer, memory, targetWordOffset);
            return Task.CompletedTask;
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            return 0;
        }
    }
}
