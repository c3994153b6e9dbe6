/*
 * Contract for a buffer that caches device values and stages pending writes. Reads fill the cache
 * from the device or from a mirrored buffer, and writes stay pending until Commit or Rollback.
 * Cached ranges can be invalidated. Addresses are relative to the buffer, and ByteOffset and
 * WordSizeInBytes let mirrored buffers line up their copies.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferChangeTracking
{
	public interface IChangeTrackingBuffer : IRandomAccessBuffer
	{
		BufferSegmentCollection UpdateFromDevice(AddressRangeCollection addressRangesToRead, bool verify = true);
		Task<BufferSegmentCollection> UpdateFromDeviceAsync(AddressRangeCollection addressRangesToRead, bool verify = true);
		BufferSegmentCollection UpdateFromMirroredRange(IChangeTrackingBuffer sourceBuffer, AddressRange sourceRange, AddressRange targetRange);

		void Rollback();

		void Commit(bool verify = true);
		Task CommitAsync(bool verify = true);
		void InvalidateCachedMemory(AddressRange byteRange);
		int WordSizeInBytes { get; }
		int ByteOffset { get; }
		BufferSegmentCollection GetKnownValues(AddressRange addressRange);
		void CommitRangeIfMirrored(MemoryIdentifier sourceMemory, IChangeTrackingBuffer sourceBuffer, AddressRange sourceRange, AddressRange targetRange);
		AddressRangeCollection GetPendingRanges();
		AddressRange GetFullRange();
		void ForceSetDeviceData(IBufferSegment segmentToCopy);
	}
}
