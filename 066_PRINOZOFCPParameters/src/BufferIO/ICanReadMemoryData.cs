/*
 * Contract for reading device data for a set of address ranges, synchronously or asynchronously,
 * with optional verification.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferIO
{
	public interface ICanReadMemoryData
	{
		BufferSegmentCollection ReadData(AddressRangeCollection addressRanges, bool verify = true);
		Task<BufferSegmentCollection> ReadDataAsync(AddressRangeCollection addressRanges, bool verify = true);
	}
}
