/*
 * ICanGetParameterData reads the values of parameter keys from a named memory bank, optionally
 * verified or forcing a device read. IBufferManager adds refreshing parameters from the device and
 * staging writes by parameter key, mirrored pair, raw segment or memory block. Staged writes are
 * then committed or rolled back, and cached volatile memory can be invalidated.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferManagement
{
	public interface ICanGetParameterData
	{
		IDictionary<ParameterKey, object> GetParameterValues(string memoryBankName, IEnumerable<ParameterKey> parameterKeys, bool verify = true, bool forceRead = false);
		Task<IDictionary<ParameterKey, object>> GetParameterValuesAsync(string memoryBankName, IEnumerable<ParameterKey> parameterKeys, bool verify = true, bool forceRead = false);
	}

	public interface IBufferManager : ICanGetParameterData
	{
		void UpdateFromDevice(IEnumerable<ParameterKey> parameters, bool verify = true, bool forceRead = false);
		Task UpdateFromDeviceAsync(IEnumerable<ParameterKey> parameters, bool verify = true, bool forceRead = false);

		void OverrideDeviceValues(IEnumerable<KeyValuePair<MirroredParameterPair, object>> parameterValues);
		void WriteValues(IEnumerable<KeyValuePair<ParameterKey, object>> parameterValues);
		void WriteValues(IEnumerable<KeyValuePair<MirroredParameterPair, object>> parameterValues);
		void WriteBufferSegments(string memoryBankName, IEnumerable<IBufferSegment> segmentsToWrite);
		void WriteMemoryBlock(ParameterKey location, EndiannessAwareByteArray bytes);
		void CommitWrites(bool verify = true);
		Task CommitWritesAsync(bool verify = true);

		void Rollback();

		void InvalidateCachedVolatileMemory();
	}
}
