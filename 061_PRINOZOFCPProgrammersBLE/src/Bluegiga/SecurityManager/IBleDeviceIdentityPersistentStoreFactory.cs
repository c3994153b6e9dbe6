using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	/// <summary>
	/// Converts between bond identities and the raw persistent store key-value pairs, in both
	/// directions.
	/// </summary>
	public interface IBleDeviceIdentityPersistentStoreFactory
	{
		/// <summary>
		/// this method is ultimately called when reading from the
		/// Bluegiga dongle after executing SM_FETCH_KEY,
		/// since SM_FETCH_KEY returns the results via a set of events
		/// for key-value pairs.
		/// </summary>
		public IBleDeviceIdentity CreateDeviceIdentityFromPersistentStoreKeyValuePair(
			IReadOnlyDictionary<PersistentStoreKey, BluegigaByteArray> persistentStoreValues
			);

		/// <summary>
		/// After the bond status event immediately after a bonding attempt, 
		/// we won't know the contents of the slot, so we want to have the cache
		/// write these values into defaulted values since we know the current bond.
		/// 
		/// This method writes our manufactured copy of that data into the cache,
		/// since it already has the values.
		/// </summary>
		public IReadOnlyDictionary<PersistentStoreKey, BluegigaByteArray> CreatePersistentStoreKeyValuePairsFromDeviceIdentity(
			IBleDeviceIdentity identity
			);
	}
}
