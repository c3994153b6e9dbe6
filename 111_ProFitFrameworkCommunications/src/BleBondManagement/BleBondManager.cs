/*
 * Keeps BLE bond keys in a per-patient store in step with the programmer connection's in-memory
 * identity store. A patient key is hashed from the patient's name and birth date, and
 * CurrentPatientId holds it between calls. LoadBondsForPatient copies stored bonds into the
 * identity store when the patient changes, and UpdateBondInfoForDevice saves a device's bond on a
 * pool thread. The store's DeviceIdentityReplacedOrInvalidated event drives key updates or
 * deletions in the data provider, so Dispose must run to detach the handler.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using ProFit.Framework.Communications.BleBondManagement.Data;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.BleBondManagement {
	public class BleBondManager : IDisposable {
		/// <summary>
		/// Every failure below is logged as a warning instead of being rethrown, so a bond problem
		/// never breaks the caller's connection flow.
		/// </summary>
		private readonly Logger _log = Logger.Common();

		public IBleProgrammerConnection ProgrammerConnection { get; }
		public IBleBondDataProvider DataProvider { get; }
		/// <summary>
		/// Null means no usable patient key, and bond rows are then neither loaded nor inserted.
		/// </summary>
		protected long? CurrentPatientId { get; set; }

		public BleBondManager(IBleProgrammerConnection programmerConnection, IBleBondDataProvider dataProvider) {
			ProgrammerConnection = programmerConnection.ThrowIfNull(nameof(programmerConnection));
			DataProvider = dataProvider.ThrowIfNull(nameof(dataProvider));

			ProgrammerConnection.BleDeviceIdentityStore.ThrowIfNull(nameof(programmerConnection) + "." + nameof(programmerConnection.BleDeviceIdentityStore));
			// This subscription is the only path by which key changes made inside the identity
			// store reach the database.
			ProgrammerConnection.BleDeviceIdentityStore.DeviceIdentityReplacedOrInvalidated += OnDeviceIdentityReplacedOrInvalidated;
		}

		/// <summary>
		/// Does nothing when the computed patient key equals CurrentPatientId, so calling it again
		/// for the same patient is cheap.
		/// </summary>
		public void LoadBondsForPatient(IPatientDataProvider patientData) {
			long? newPatientId = GetUniquePatientId(patientData);

			if (newPatientId != CurrentPatientId) {
				CurrentPatientId = newPatientId;

				// Unused identities are cleared before loading, so bonds from the previous patient
				// do not stay in the store alongside the new ones.
				ProgrammerConnection.BleDeviceIdentityStore.ClearUnusedDeviceIdentities();

				if (ProgrammerConnection.TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity progID)) {
					if (CurrentPatientId.HasValue) {
						foreach (IBleDeviceIdentity bond in DataProvider.GetBonds(CurrentPatientId.Value, progID)) {
							// When the store already holds this address, its existing entry wins
							// and is written back to the database, so the rows take the store's
							// keys.
							if (!ProgrammerConnection.BleDeviceIdentityStore.TryAddOrGetExisting(bond, out IBleDeviceIdentity existingBond)) {
								if (DataProvider.UpdateBonds(progID, existingBond)) {
									_log.Debug(nameof(BleBondManager), $"Updated bond data for identity address {bond.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.");
								} else {
									_log.Warn(nameof(BleBondManager), $"Failed to update bond data for identity address {bond.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.");
								}
							} else {
								_log.Debug(nameof(BleBondManager), $"Loaded bond data for identity address {bond.IdentityAddress} to {ProgrammerConnection.ProgrammerType}.");
							}
						}
					}
				}
			}
		}

		// Requires that the programmer AID is the ONLY potential source for existent tablet<->AID bonds in the tablet pool.
		// We are forced to delete these bonds in the tablet pool because we cannot "rely" on the AID's bond manager,
		// which may very well have been removed (e.g., factory reset or firmware update)
		/// <summary>
		/// Deletes a device aid identity from the tablet pool for all programmers and from the programmer connection's
		/// identity store, and also deletes bonds existent in the tablet pool between this AID and all other programmers.
		/// </summary>
		public async Task DeleteAllAidBondsAcrossProgrammersForDeviceAsync(IBleDeviceIdentity aidIdentity) {
			// A null identity or one without an address is ignored, and nothing is deleted.
			if (aidIdentity?.IdentityAddress.HasValue ?? false) {
				// Each step has its own try block, so a failed database delete still lets the
				// store removal run.
				try {
					DataProvider.DeleteAllAidBondsAcrossProgrammersForDevice(aidIdentity);
				}
				catch (Exception ex) {
					string message = $"Unexpected error deleting bond data for {aidIdentity.IdentityAddress}.";
					_log.Warn(nameof(BleBondManager), message, ex);
				}
				try {
					await ProgrammerConnection.BleDeviceIdentityStore.RemoveDeviceIdentityAsync(aidIdentity.IdentityAddress.Value).ConfigureAwait(false);
				}
				catch (Exception ex) {
					string message = $"Unexpected error removing identity address {aidIdentity.IdentityAddress} from {ProgrammerConnection?.ProgrammerType} identity store.";
					_log.Warn(nameof(BleBondManager), message, ex);
				}
			}
		}

		/// <summary>
		/// The programmer row is written first, and a failure there returns before any bond row is
		/// touched.
		/// </summary>
		private void SaveBond(ILiveDeviceIdentity liveDeviceIdentity, IBleDeviceIdentity bleDeviceIdentity) {
			liveDeviceIdentity.ThrowIfNull(nameof(liveDeviceIdentity));
			bleDeviceIdentity.ThrowIfNull(nameof(bleDeviceIdentity));

			if (ProgrammerConnection.TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity progID)) {
				if (!DataProvider.InsertOrUpdateProgrammer(progID)) {
					string message = $"Failed to persist {ProgrammerConnection.ProgrammerType} identity ({progID.IdentityAddress}) to bond key database.";
					_log.Warn(nameof(BleBondManager), message);
					return;
				}

				// Without a patient key no new row is inserted, but UpdateBonds below still
				// refreshes the keys in any rows that already exist for this programmer and device
				// pair.
				if (CurrentPatientId != null) {
					if (DataProvider.InsertBond(CurrentPatientId.Value, progID, bleDeviceIdentity, liveDeviceIdentity.SerialNumber)) {
						_log.Debug(nameof(BleBondManager), $"Persisted bond data for {liveDeviceIdentity} ({bleDeviceIdentity.IdentityAddress}) on {ProgrammerConnection.ProgrammerType}.");
					} else {
						string message = $"Failed to insert bond data for {liveDeviceIdentity} ({bleDeviceIdentity.IdentityAddress}) on {ProgrammerConnection.ProgrammerType}.";
						_log.Warn(nameof(BleBondManager), message);
					}
				}

				if (DataProvider.UpdateBonds(progID, bleDeviceIdentity)) {
					_log.Debug(nameof(BleBondManager), $"Updated bond data for {liveDeviceIdentity} ({bleDeviceIdentity.IdentityAddress}) on {ProgrammerConnection.ProgrammerType}.");
				} else {
					string message = $"Failed to update bond data for {liveDeviceIdentity} on {ProgrammerConnection.ProgrammerType}.";
					_log.Warn(nameof(BleBondManager), message);
				}
			}
		}

		/// <summary>
		/// Runs on whatever thread raises the store event, so each branch catches everything rather
		/// than letting an exception escape into the store.
		/// </summary>
		private void OnDeviceIdentityReplacedOrInvalidated(
			object sender,
			(IBleDeviceIdentity newDeviceIdentity, bool isIdentityChanged) bondChange
		) {
			if (ProgrammerConnection.TryGetProgrammerBleDeviceIdentity(out IBleDeviceIdentity progID)) {
				// A changed identity has its keys rewritten in every row for this programmer and
				// device pair, while an invalidated one has all those rows deleted.
				if (bondChange.isIdentityChanged) {
					try {
						if (DataProvider.UpdateBonds(progID, bondChange.newDeviceIdentity)) {
							_log.Debug(nameof(BleBondManager), $"Updated bond data for identity address {bondChange.newDeviceIdentity.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.");
						} else {
							_log.Warn(nameof(BleBondManager), $"Failed to update bond data for identity address {bondChange.newDeviceIdentity.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.");
						}
					}
					catch (Exception ex) {
						string message = $"Unexpected error updating bond data for identity address {bondChange.newDeviceIdentity.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.";
						_log.Warn(nameof(BleBondManager), message, ex);
					}
				} else {
					try {
						if (DataProvider.DeleteBonds(progID, bondChange.newDeviceIdentity)) {
							_log.Debug(nameof(BleBondManager), $"Deleted bond data for identity address {bondChange.newDeviceIdentity.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.");
						} else {
							_log.Warn(nameof(BleBondManager), $"Failed to delete bond data for identity address {bondChange.newDeviceIdentity.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.");
						}
					}
					catch (Exception ex) {
						string message = $"Unexpected error deleting bond data for {bondChange.newDeviceIdentity.IdentityAddress} on {ProgrammerConnection.ProgrammerType}.";
						_log.Warn(nameof(BleBondManager), message, ex);
					}
				}
			}
		}

		public void UpdateBondInfoForDevice(IDeviceModel deviceModel) {
			deviceModel.ThrowIfNull(nameof(deviceModel));

			// Only devices reached through this manager's own programmer connection are saved, and
			// devices on other programmers are skipped.
			if (ReferenceEquals(deviceModel.ProgrammerModel.ProgrammerConnection, ProgrammerConnection)) {
				// Both identities are read here on the caller's thread, and either may be null if
				// a link in the chain is missing.
				var liveDeviceIdentity = deviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>()?.LiveDeviceIdentity;
				var bleDeviceIdentity = deviceModel.DeviceConnectionManager?.DeviceConnection?.InnerConnection?.AsBleDeviceConnection()?.AsExtendedBleDeviceConnection()?.DeviceIdentity;

				// The save is fire-and-forget, and any exception is logged inside the task because
				// nothing awaits it.
				Task.Run(() => {
					try {
						SaveBond(liveDeviceIdentity, bleDeviceIdentity);
					}
					catch (Exception ex) {
						string message = $"Unexpected error persisting bond data for {liveDeviceIdentity} on {ProgrammerConnection.ProgrammerType}.";
						_log.Warn(nameof(BleBondManager), message, ex);
					}
				});
			}
		}

		/// <summary>
		/// Unlike LoadBondsForPatient, this call changes no identity store. It only renames stored
		/// rows from the old patient key to the new one.
		/// </summary>
		public void UpdatePatientInfo(IPatientDataProvider patientData) {
			long? newPatientId = GetUniquePatientId(patientData);

			if (newPatientId != CurrentPatientId) {
				long? oldPatientId = CurrentPatientId;
				CurrentPatientId = newPatientId;

				try {
					// The rows are renamed only when both keys exist, so moving from no key to a
					// key just records the new key.
					if (newPatientId.HasValue) {
						if (oldPatientId.HasValue) {
							DataProvider.UpdatePatientId(oldPatientId.Value, newPatientId.Value);
						}
					}
				}
				catch (Exception ex) {
					string message = $"Unexpected error loading bond data to {ProgrammerConnection.ProgrammerType}.";
					_log.Warn(nameof(BleBondManager), message, ex);
				}
			}
		}

		/// <summary>
		/// Returns null when there is no provider or patient data, when the name is blank, or when
		/// the birth date is estimated. Otherwise it hashes the upper-cased name plus the birth
		/// date, so "Ann" born 5 March 1980 gives "ANN19800305".
		/// </summary>
		private long? GetUniquePatientId(IPatientDataProvider patientDataProvider) {
			var patientData = patientDataProvider?.GetPatientData();
			if (patientData == null ||
				string.IsNullOrWhiteSpace(patientDataProvider.PatientName) ||
				patientDataProvider.IsBirthDateEstimated
			) {
				return null;
			}

			return $"{patientDataProvider.PatientName.ToUpperInvariant()}{patientData.Birthdate:yyyyMMdd}".GetStableHashCode();
		}

		public void Dispose() {
			// Null-checked so that Dispose still works if the store has been cleared.
			if (ProgrammerConnection?.BleDeviceIdentityStore != null) {
				ProgrammerConnection.BleDeviceIdentityStore.DeviceIdentityReplacedOrInvalidated -= OnDeviceIdentityReplacedOrInvalidated;
			}
		}
	}
}
