using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	/// <summary>
	/// In-memory mirror of the dongle's persistent store slots, so lookups avoid a serial round
	/// trip. It has to be kept in step with every write and delete on the dongle.
	/// </summary>
	internal interface IBluegigaBondKeyPersistentStoreSlotCache
	{
		/// <param name="identityAddress">
		/// The address we want to look for.
		/// </param>
		/// <param name="slot">
		/// The slot index that contains the bond from the DB containing a matching address as described.
		/// </param>
		/// <param name="slotContents">
		/// Output containing the previously written contents of the specified slot.
		/// </param>
		/// <returns>
		/// true on success, false if retrieval fails for some reason.
		/// When true, <paramref name="slot"/> will be set appropriately to indicate the slot containing
		/// that address as its identity address.
		/// </returns>
		public bool TryGetSlotAndKeysForIdentity(DeviceAddress identityAddress, out int slot, out IBleDeviceIdentity slotContents);

		/// <summary>
		/// Attempts to retrieve values saved in the persistent store for a specified index.
		/// </summary>
		/// <param name="slot">
		/// The index of the target slot.</param>
		/// <param name="slotContents">
		/// The items in the slot as the DB last knew them, if the return value indicates success.</param>
		/// <returns>
		/// false if the slot has already been deleted or fails to be read for some reason.</returns>
		public bool TryGetIdentityInSlot(int slot, out IBleDeviceIdentity slotContents);

		/// <summary>
		/// Updates the last access time for a devices, and can optionally update the <see cref="ConnectionStatusFlags"/> for that slot at the same
		/// time.
		/// </summary>
		/// <param name="slotIndex">The index of the slot containing the device.</param>
		/// <param name="statusFlags">The new flags, if specified.</param>
		public void UpdateLastAccessTimestampOrFlagsForSlot(int slotIndex, ConnectionStatusFlags? statusFlags = null);

		/// <summary>
		/// Delete a slot immediately.
		/// </summary>
		public IBleDeviceIdentity DeleteSlot(int slotIndex);

		/// <summary>
		/// Attempts to find the oldest slot matching the search criteria, where it does not have an active connection flag.
		/// </summary>
		public bool TryGetOldestSlotWithoutActiveConnection(out int oldestSlot, PersistentStoreSlotTypes slotTypes = PersistentStoreSlotTypes.All);

		/// <summary>
		/// Updates the slot identified by the provided index to store the identity.   Used after adding bonds.
		/// </summary>
		public void StoreIdentityInSlot(int slotIndex, IBleDeviceIdentity identity);
		/// <summary>
		/// Empties the whole mirror, so later lookups miss until the slots are read again.
		/// </summary>
		public void ClearAllCachedSlots();
		/// <summary>
		/// Reports whether a slot index is software managed or reserved. Returns false when the
		/// index cannot be classified.
		/// </summary>
		bool TryGetSlotIndexType(int slotIndex, out PersistentStoreSlotTypes slotType);
	}
}
