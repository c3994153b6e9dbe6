/*
 * Reads bytes from in-memory simulated banks kept in a dictionary keyed by memory identifier. A
 * word offset is turned into a byte offset using that bank's word size from MemoryProperties.
 * ReadAsync runs the synchronous read and wraps its result in a completed task, and the overhead
 * estimate is always zero. MemoryProperties has no initializer, so it must be assigned before the
 * first read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class ArrayBackedReadDataCommand : IReadDataCommand, ICanEstimateCommandExecutionOverhead, IReadAndVerifyDataCommand
    {
        public Dictionary<MemoryIdentifier, SimulatedMemoryBank> MemoryBankDictionary = new Dictionary<MemoryIdentifier, SimulatedMemoryBank>();
        public IDictionary<MemoryIdentifier, MemoryProperties> MemoryProperties;

        public byte[] Read(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            // The memory needs an entry in both dictionaries; if either is missing,
            // InvalidOperationException is thrown before anything is read.
            if (!MemoryBankDictionary.ContainsKey(memory)
                || !MemoryProperties.ContainsKey(memory))
            {
                throw new InvalidOperationException("Invalid memory provided to be read. Property information does not exist for memory: " + memory.Name);
            }

            var wordSize = MemoryProperties[memory].WordSizeInBytes;

            // For example, word offset 3 in a bank with 4-byte words starts the read at byte 12.
            var sourceOffsetBytes = sourceOffsetWords * wordSize;
            var result = new byte[lengthBytes];
            for (var i = 0; i < lengthBytes; i++)
            {
                // Each byte goes through the bank indexer, so addresses outside the stored window
                // read as zero and addresses at or past TotalSize throw
                // ArgumentOutOfRangeException.
                result[i] = MemoryBankDictionary[memory][(sourceOffsetBytes + i)];
            }

            return result;
        }

        public Task<byte[]> ReadAsync(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            return Task.FromResult(Read(memory, sourceOffsetWords, lengthBytes));
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            return 0;
        }
    }
}
