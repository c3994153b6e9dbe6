/*
 * Reads address ranges from one memory bank by handing them, together with the verify flag, to a
 * single read strategy; the synchronous call blocks on the asynchronous one.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferIO
{
    public class MemoryRangeReader : ICanReadMemoryData
    {
        private readonly MemoryIdentifier _targetMemory;
        private readonly IReadStrategy _readStrategy;

        public MemoryRangeReader(MemoryIdentifier targetMemory, IReadStrategy readStrategy)
        {
            _targetMemory = targetMemory;
            _readStrategy = readStrategy.ThrowIfNull("readStrategy");
        }

        #region Implementation of ICanReadMemoryData

        public BufferSegmentCollection ReadData(AddressRangeCollection addressRanges, bool verify = true)
        {
            return ReadDataAsync(addressRanges, verify).AwaitSynchronously();
        }

        /// <summary>
        /// Everything beyond supplying the bank fixed at construction is left to the read strategy,
        /// including what the verify flag does.
        /// </summary>
        public Task<BufferSegmentCollection> ReadDataAsync(AddressRangeCollection addressRanges, bool verify = true)
        {
            return _readStrategy.ReadAsync(_targetMemory, addressRanges, verify);
        }

        #endregion
    }
}
