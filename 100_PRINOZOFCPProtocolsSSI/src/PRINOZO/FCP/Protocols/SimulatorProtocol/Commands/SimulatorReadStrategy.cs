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

        public BufferSegmentCollection Read(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify)
        {
            return ReadAsync(targetMemory, rangesToRead, verify).AwaitSynchronously();
        }

        public async Task<BufferSegmentCollection> ReadAsync(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify)
        {
            var segments = new BufferSegmentCollection();
            foreach (var range in rangesToRead)
            {
                // Passes word offset 0 for every range; the range position appears only in the
                // segment's byte index below.
                var buffer = await _readDataCommand.ReadAsync(targetMemory, 0, range.ByteCount).ConfigureAwait(false);
                segments.Add(new BufferSegment(range.ByteIndex, buffer, false), true);
            }
            return segments;
        }
    }
}
