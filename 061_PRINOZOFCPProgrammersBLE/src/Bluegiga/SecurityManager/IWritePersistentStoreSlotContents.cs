using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	/// <summary>
	/// Writes a complete bond identity into one persistent store slot on the dongle.
	/// </summary>
	public interface IWritePersistentStoreSlotContents
	{
		/// <summary>
		/// Attempts to overwrite an existing bond in a persistent store to the dongle.
		/// 
		/// If the slot index specified does not already contain bond information, this
		/// takes steps to ensure all bond-related materials are removed from the slot
		/// before writing our own info.
		/// </summary>
		/// <param name="deviceIdentity">
		/// The new data to write to the device.
		/// </param>
		/// <param name="slotIndex">
		/// The slot index in the persistent store to write the keys to.
		/// </param>
		/// <param name="toggleBonding">
		/// Toggles bonding, as well as setting the appropriate connection flags
		/// for a newly added connection.
		/// </param>
		/// <param name="includeCentralEdivAndRand">
		/// Are we including master_r_diversifier?
		/// For Peripheral connection, the answer wil be no since its master is the programmer.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="includeCentralEdivAndRand"/> is true, but master_r_diversifier was not populated.</exception>
		public Task WritePersistentStoreSlotContentsAsync(
			IBleDeviceIdentity deviceIdentity,
			int slotIndex,
			bool toggleBonding = true,
			bool includeCentralEdivAndRand = false);
	}
}
