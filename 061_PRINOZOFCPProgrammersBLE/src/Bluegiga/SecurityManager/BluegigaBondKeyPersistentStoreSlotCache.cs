/*
 * Keeps an in-memory record of which device identity occupies each of the eight bond-key slots,
 * with a last-access time and connection flags, and picks slots to reuse. Slots from the managed
 * start index up to 7 are reserved; the lower ones are software-managed. Callers store an identity
 * after writing a slot, update its timestamp or flags as connections change, and ask for a free or
 * least-recently-used unconnected slot of a given type. Only slots the caller has stored are known
 * here; nothing reads the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	internal class BluegigaBondKeyPersistentStoreSlotCache : IBluegigaBondKeyPersistentStoreSlotCache
	{
		public const int SlotCount = 8;
		private const int ManagedSlotStartIndex = 6;
		private readonly IReadOnlyCollection<int> _reservedSlotIndices;
		private static readonly IReadOnlyCollection<int> AllSlotIndices = new HashSet<int>(Enumerable.Range(0, SlotCount));
		private readonly Dictionary<int, SlotRecord> _storeSlots = new Dictionary<int, SlotRecord>(SlotCount);

		private class SlotRecord
		{
			public DateTimeOffset LastAccessTimestamp { get; set; }
			public ConnectionStatusFlags ConnectionFlags { get; set; }
			public IBleDeviceIdentity Identity { get; set; }
		}

		public BluegigaBondKeyPersistentStoreSlotCache(int managedSlotStartIndex = ManagedSlotStartIndex)
		{
			// Example: a start of 6 gives Range(6, 2), so slots 6 and 7 are reserved. A start
			// above 8 makes the count negative and Range throws.
			_reservedSlotIndices = new HashSet<int>(Enumerable.Range(managedSlotStartIndex, SlotCount - managedSlotStartIndex));
		}

		/// <summary>
		/// Returns the cached identity, or null when the slot had no record.
		/// </summary>
		public IBleDeviceIdentity DeleteSlot(int slotIndex)
		{
			IBleDeviceIdentity? deletedSlotContents = null;

			if (_storeSlots.TryGetValue(slotIndex, out SlotRecord? removedRecord))
			{
				deletedSlotContents = removedRecord.Identity;
			}

			// Remove from storeSlots (can be called if not currently cached)
			_storeSlots.Remove(slotIndex);
			return deletedSlotContents;
		}

		private bool TryGetNextOpenSlot(out int openSlotIndex, IReadOnlyCollection<int>? slotIndicesToConsider = null)
		{
			bool openSlot = false;
			if (slotIndicesToConsider == null)
			{
				slotIndicesToConsider = AllSlotIndices;
			}

			// FirstOrDefault stops at the first index whose predicate is true, so openSlot stays
			// true only when a free slot was found. With none free the index comes back as 0,
			// which is why the flag is returned rather than the index.
			openSlotIndex = slotIndicesToConsider.FirstOrDefault(x => openSlot = !_storeSlots.ContainsKey(x));
			return openSlot;
		}

		public bool TryGetOldestSlotWithoutActiveConnection(out int oldestSlot, PersistentStoreSlotTypes slotTypes = PersistentStoreSlotTypes.All)
		{
			// Combined flag values that are not declared members fail IsDefined and are rejected,
			// just like None.
			if (slotTypes == PersistentStoreSlotTypes.None || !Enum.IsDefined(typeof(PersistentStoreSlotTypes), slotTypes))
			{
				throw new System.ArgumentOutOfRangeException(nameof(slotTypes));
			}

			IReadOnlyCollection<int> slotIndicesToConsider = AllSlotIndices;
			switch (slotTypes)
			{
				case PersistentStoreSlotTypes.SoftwareManaged:
					slotIndicesToConsider = AllSlotIndices.Except(_reservedSlotIndices).AsReadOnlyCollection();
					break;
				case PersistentStoreSlotTypes.Reserved:
					slotIndicesToConsider = _reservedSlotIndices;
					break;
			}

			if (this.TryGetNextOpenSlot(out oldestSlot, slotIndicesToConsider))
			{
				return true;
			}

			// Every considered slot is cached at this point. The unconnected one with the earliest
			// timestamp wins; because of <=, ties go to the later-enumerated slot. The result is
			// false if all are connected.
			var oldestTimestamp = DateTimeOffset.MaxValue;
			oldestSlot = -1;
			foreach (int slotIndex in slotIndicesToConsider)
			{
				if (_storeSlots.TryGetValue(slotIndex, out SlotRecord storeSlot) &&
					!storeSlot.ConnectionFlags.HasFlag(ConnectionStatusFlags.Connected) &&
					storeSlot.LastAccessTimestamp <= oldestTimestamp)
				{
					oldestSlot = slotIndex;
					oldestTimestamp = storeSlot.LastAccessTimestamp;
				}
			}

			return oldestSlot >= 0;
		}

		public bool TryGetSlotAndKeysForIdentity(DeviceAddress identityAddress, out int slot, out IBleDeviceIdentity? slotContents)
		{
			var matchFound = false;
			slot = -1;
			slotContents = null;
			KeyValuePair<int, SlotRecord> matchingRecord = _storeSlots.FirstOrDefault(
				x => matchFound = x.Value?.Identity?.IdentityAddress?.Equals(identityAddress) ?? false);
			if (!matchFound)
			{
				return false;
			}

			slot = matchingRecord.Key;
			slotContents = matchingRecord.Value.Identity;
			return true;
		}

		public bool TryGetIdentityInSlot(int slot, out IBleDeviceIdentity? slotContents)
		{
			slotContents = null;
			if (_storeSlots.TryGetValue(slot, out SlotRecord storeSlot))
			{
				slotContents = storeSlot.Identity;
				return true;
			}

			return false;
		}

		public void StoreIdentityInSlot(int slotIndex, IBleDeviceIdentity identity)
		{
			// Replaces any existing record, so the connection flags reset to their default.
			_storeSlots[slotIndex] = new SlotRecord
			{
				Identity = identity,
				LastAccessTimestamp = DateTimeOffset.UtcNow,
			};
		}

		public void UpdateLastAccessTimestampOrFlagsForSlot(int slotIndex, ConnectionStatusFlags? statusFlags = null)
		{
			if (_storeSlots.TryGetValue(slotIndex, out SlotRecord storeSlot))
			{
				if (statusFlags.HasValue)
				{
					storeSlot.ConnectionFlags = statusFlags.Value;
				}
				storeSlot.LastAccessTimestamp = DateTimeOffset.UtcNow;
			}
		}

		public void ClearAllCachedSlots() => _storeSlots.Clear();

		/// <summary>
		/// Reserved is checked first; an index outside 0 to 7 returns false, leaving slotType as
		/// SoftwareManaged.
		/// </summary>
		public bool TryGetSlotIndexType(int slotIndex, out PersistentStoreSlotTypes slotType)
		{
			slotType = PersistentStoreSlotTypes.SoftwareManaged;
			if (_reservedSlotIndices.Contains(slotIndex))
			{
				slotType = PersistentStoreSlotTypes.Reserved;
			}
			else if (!AllSlotIndices.Contains(slotIndex))
			{
				return false;
			}

			return true;
		}
	}
}
