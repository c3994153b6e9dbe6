/*
 * The common image segment record: memory segment id, address, size of the hashed data, a 32-bit
 * CRC and the memory space id.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "ImageSegment", Description = "Location and hash of an image segment.")]
    public interface IAfsReadImageSegmentLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(Id), Description = "Hardware specific memory segment ID identifying SDRAM, FRAM or NOR.")]
        uint Id { get; }
        [GenerateDataProvider(Name = nameof(Address), Description = "SDRAM address or offset into storage medium of the segment.")]
        uint Address { get; }
        [GenerateDataProvider(Name = nameof(Size), Description = "Size of hashed data in bytes.")]
        uint Size { get; }
        /// <summary>
        /// A 32-bit CRC fits a uint exactly, so all of its bits count.
        /// </summary>
        [GenerateDataProvider(Name = nameof(Hash), Description = "The value of the 32 bit CRC over the whole segment.")]
        uint Hash { get; }
        /// <summary>
        /// Unlike the four fields above, this one has no data-provider attribute.
        /// </summary>
        MemoryTargetIdsV1 SpaceId { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
