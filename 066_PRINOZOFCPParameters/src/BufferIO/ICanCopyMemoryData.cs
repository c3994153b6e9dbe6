/*
 * Contract for copying a range of a given memory into a target range.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Parameters.BufferIO
{
	public interface ICanCopyMemoryData
	{
		void CopyMemoryData(MemoryIdentifier sourceMemory, AddressRange sourceRange, AddressRange targetRange);
	}
}
