using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    /// <summary>
    /// Reads each range through the injected read command. The field is filled by the dependency
    /// resolver, not by a constructor.
    /// </summary>
    public class SimulatorReadStrategy : IReadStrategy
    {
        [NeedsDependency]
        private readonly IReadDataCommand _readDataCommand;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _bankInfo;

        public BufferSegmentCollection Read(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify)
        {
            return ReadAsync(targetMemory, rangesToRead, verify).AwaitSynchronously();
        }

        public async Task<BufferSegmentCollection> ReadAsync(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify)
        {
            var segments = new BufferSegmentCollection();
            foreach (var range in rangesToRead)
            {
                // The read command takes a word offset, so the range's byte position is divided by
                // the bank's word size; that byte position is also the segment's byte index below.
                var wordSizeInBytes = _bankInfo.MemoryBankProperties[targetMemory].WordSizeInBytes;
                var buffer = await _readDataCommand.ReadAsync(targetMemory, range.ByteIndex / wordSizeInBytes, range.ByteCount).ConfigureAwait(false);
                segments.Add(new BufferSegment(range.ByteIndex, buffer, false), true);
            }
            return segments;
        }
    }
}
