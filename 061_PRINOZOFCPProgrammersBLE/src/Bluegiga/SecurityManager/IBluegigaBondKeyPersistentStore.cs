using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	/// <summary>
	/// Writes, updates and removes bonds held in dongle persistent store slots, and also exposes
	/// the reads of its base interface.
	/// </summary>
	public interface IBluegigaBondKeyPersistentStore
		:IReadPersistentStoreSlotContents
	{
		/// <summary>
		/// Returns the identity that was written. How the target slot is chosen is left to the
		/// implementation.
		/// </summary>
		public Task<IBleDeviceIdentity> TryWriteBleDeviceIdentityToPersistentStoreSlotAsync(
			IBleDeviceIdentity identityToAdd
			);

		/// <summary>
		/// This is invoked after a bond status event that indicates a connection has been made.
		/// </summary>
		public Task UpdateConnectionStatusFlagsForBondHandleSync(int slotIndex, ConnectionStatusFlags statusFlags);

		/// <summary>
		/// Removes all data in the slot, making the slot available for new pairings.
		/// </summary>
		public Task RemoveDeviceIdentityFromPersistentStoreBySlotIndexAsync(int slotIndex);

		/// <summary>
		/// Makes sure the reserved slot managed by the dongle stack is free before the stack needs
		/// it.
		/// </summary>
		public Task EnsureReservedBluegigaManagedSlotIsAvailableAsync();

		/// <summary>
		/// Remove a single slot matching the supplied address from the persistent store.
		/// </summary>
		public Task RemoveDeviceIdentityFromPersistentStoreByIdentityAddressAsync(DeviceAddress identityAddress);

		/// <summary>
		/// Slot indices the store keeps reserved and does not assign to software-managed bonds.
		/// </summary>
		public IReadOnlyCollection<int> ReservedSlotIndices { get; }
	}
}
