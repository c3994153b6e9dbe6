/*
 * Implements IReadAndVerifyDataCommand without any verification. Every read goes straight to the
 * injected IReadDataCommand, which makes this the single-read counterpart of
 * ReadDataWithReadVerifyCommand. The overhead estimate is passed through from the reader
 * unchanged.
 */
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class ReadDataWithNoVerificationCommand : IReadAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead
    {
        [NeedsDependency]
        private readonly IReadDataCommand _readCommand = null;

        /// <exclude />
        public byte[] Read(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
        {
            // Blocks on the async path, so synchronous and asynchronous reads take the same route.
            return this.ReadAsync(memoryBank, sourceOffsetWords, lengthBytes).AwaitSynchronously();
        }

        /// <exclude />
        public Task<byte[]> ReadAsync(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
        {
            return this._readCommand.ReadAsync(memoryBank, sourceOffsetWords, lengthBytes);
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            // The cast throws InvalidCastException if the injected reader does not also implement
            // ICanEstimateCommandExecutionOverhead.
            return ((ICanEstimateCommandExecutionOverhead)this._readCommand).GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
        }
    }
}
