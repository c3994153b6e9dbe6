using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	/// <summary>
	/// Reads bond slots from the dongle. A cancelled token surfaces as an exception, not as an
	/// empty result.
	/// </summary>
	public interface IReadPersistentStoreSlotContents
	{
		/// <summary>
		/// Reads all bonds and their respective properties.
		/// </summary>
		/// <exception cref="TaskCanceledException">The specified cancellation token has been cancelled.</exception>
		/// <exception cref="OperationCanceledException">The specified cancellation token has been cancelled.</exception>
		public Task<IReadOnlyDictionary<int, IBleDeviceIdentity>> ReadPersistentStoreSlotContentsAsync(CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Reads slot contents for the specific index supplied.
		/// </summary>
		/// <exception cref="TaskCanceledException">The specified cancellation token has been cancelled.</exception>
		/// <exception cref="OperationCanceledException">The specified cancellation token has been cancelled.</exception>
		public Task<IBleDeviceIdentity> ReadPersistentStoreSlotContentsForIndexAsync(
			int slotIndex,
			CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Attempts to wait (up to a certain amount of time) for the persistent store for 
		/// a slot to be filled in with keys.  Used after a bond status event, indicating that connection has been
		/// made to a peripheral.
		/// </summary>
		/// <returns>
		/// true and the key collection on success if all keys could be retrieved successfully.
		/// false and null on failure to retreive all keys.
		/// </returns>
		public Task<(bool allKeysPopulated, IBleDeviceIdentity? deviceIdentity)> TryWaitForAllKeysToBePopulatedAsync(
			int slotIndex, 
			TimeSpan maxWait, 
			CancellationToken cancellationToken = default(CancellationToken));
	}
}
