/*
 * Contract for writing device data. knownSegments supply the bytes and dirtyRanges mark what must
 * change, and ChangeTrackingBuffer records the returned segments as device values.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferIO
{
	public interface ICanWriteMemoryData
	{
		BufferSegmentCollection WriteData(BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify = true);
		Task<BufferSegmentCollection> WriteDataAsync(BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify = true);
	}
}
