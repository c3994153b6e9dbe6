/*
 * Stores programmer identities and programmer–device bond keys in a SQLite file, keyed by patient
 * and by identity address. The shared Instance copies a stock database from the installation
 * directory the first time the file is missing, then checks the schema version before handing the
 * instance out. Addresses are stored as signed 64-bit integers through the extension methods at
 * the end. Insert methods check first and then write under a lock, while update and delete methods
 * report success only when at least one row changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using ProFit.Framework.Configuration;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace ProFit.Framework.Communications.BleBondManagement.Data.SQLite {
	public class SQLiteBleBondDataProvider : SQLiteDataProviderBase, IBleBondDataProvider {
		private const string DB_NAME = "BleBonds.db";
		private const int DB_VERSION = 1;

		/// <summary>
		/// Lazy's default mode is thread-safe, so only one thread builds the instance. An exception
		/// thrown in the factory, such as the missing stock database, is cached and rethrown on
		/// every later access.
		/// </summary>
		private static Lazy<SQLiteBleBondDataProvider> _lazySingletonInstance =
			new Lazy<SQLiteBleBondDataProvider>(() => {
				string bondDBPath = Path.Combine(AppPathManager.CommonApplicationDataDirectory, DB_NAME);

				if (!File.Exists(bondDBPath)) {
					// Write the empty bond DB file
					string stockDbPath = Path.Combine(AppPathManager.InstallationDirectory, DB_NAME);
					if (File.Exists(stockDbPath)) {
						File.Copy(stockDbPath, bondDBPath);
					} else {
						throw new Exception($"BLE bond database not found ({stockDbPath}).");
					}
				}

				var bondDataProvider = new SQLiteBleBondDataProvider(new SQLiteConnectionProvider(bondDBPath, false));
				// Dependencies such as the logger are injected before Migrate runs its first
				// query.
				DependencyResolver.ResolveSingle(bondDataProvider, new[] { PRINOZO.Common.Logging.Logger.Common().BindCategory() });

				bondDataProvider.Migrate();

				return bondDataProvider;
			});
		public static SQLiteBleBondDataProvider Instance => _lazySingletonInstance.Value;

		protected override ISQLiteConnectionProvider ConnectionProvider { get; }

		/// <summary>
		/// Each lock covers a check-then-write sequence on one instance, so only callers sharing
		/// this instance are serialized.
		/// </summary>
		private object _lockInsertProgrammer = new object();
		private object _lockInsertBond = new object();

		public SQLiteBleBondDataProvider(ISQLiteConnectionProvider connectionProvider) {
			ConnectionProvider = connectionProvider;
		}

		/// <summary>
		/// Returns false when no row had the old patient key.
		/// </summary>
		public bool UpdatePatientId(long oldPatientId, long newPatientId) {
			return 0 < ExecuteNonQuery("UPDATE BOND SET PatientID = ? WHERE PatientID = ?", newPatientId, oldPatientId);
		}

		/// <summary>
		/// Returns true without writing when the row exists and both keys are null, or when the
		/// keys are byte-for-byte equal. A row whose key goes from null to set, or from set to
		/// null, is updated.
		/// </summary>
		public bool InsertOrUpdateProgrammer(IBleDeviceIdentity programmerIdentity) {
			var programmerRecord = new SQLiteProgrammerDataRecord(programmerIdentity);

			lock (_lockInsertProgrammer) {
				var existProgrammer = ExecuteQuery<SQLiteProgrammerDataRecord>("SELECT * FROM PROGRAMMER WHERE IdentityAddress = ?", programmerRecord.IdentityAddress).FirstOrDefault();
				if (existProgrammer == null) {
					return 0 < ExecuteNonQuery("INSERT INTO PROGRAMMER (IdentityAddress, IdentityResolvingKey) VALUES (?, ?)", programmerRecord.IdentityAddress, programmerRecord.IdentityResolvingKey);
				}
				else if (existProgrammer.IdentityResolvingKey != null || programmerRecord.IdentityResolvingKey != null) {
					if (existProgrammer.IdentityResolvingKey == null || programmerRecord.IdentityResolvingKey == null ||
						!existProgrammer.IdentityResolvingKey.SequenceEqual(programmerRecord.IdentityResolvingKey)) {
						return 0 < ExecuteNonQuery("UPDATE PROGRAMMER SET IdentityResolvingKey = ? WHERE IdentityAddress = ?", programmerRecord.IdentityResolvingKey, existProgrammer.IdentityAddress);
					}
				}
			}

			return true;
		}

		public IEnumerable<IBleDeviceIdentity> GetBonds(long patientId, IBleDeviceIdentity programmerIdentity) {
			// The programmer must have an address, because Value is read unconditionally.
			return ExecuteQuery<SQLiteBondDataRecord>("SELECT * FROM BOND WHERE PatientID = ? AND ProgrammerIdentityAddress = ?", patientId, programmerIdentity.IdentityAddress.Value.ToSQLiteIdentityAddress())
				.Select(bond => bond.GetBleDeviceIdentity());
		}

		/// <summary>
		/// An existing row for the same patient, programmer and device returns true and keeps its
		/// stored keys. Refreshing those keys is left to UpdateBonds.
		/// </summary>
		public bool InsertBond(long patientId, IBleDeviceIdentity programmerIdentity, IBleDeviceIdentity aidIdentity, string aidSerialNumber) {
			var bondRecord = new SQLiteBondDataRecord(patientId, programmerIdentity, aidIdentity, aidSerialNumber);

			lock (_lockInsertBond) {
				if (ExecuteQuery<SQLiteBondDataRecord>("SELECT * FROM BOND WHERE PatientID = ? AND ProgrammerIdentityAddress = ? AND IdentityAddress = ?", bondRecord.PatientID, bondRecord.ProgrammerIdentityAddress, bondRecord.IdentityAddress).FirstOrDefault() != null) {
					return true;
				}

				return 0 < ExecuteNonQuery(@"
					INSERT INTO BOND (PatientID, ProgrammerIdentityAddress, IdentityAddress, IdentityResolvingKey, LongTermKey, EncryptedDiversifier, RandomValue, SerialNumber)
					VALUES (?, ?, ?, ?, ?, ?, ?, ?)
				",
					bondRecord.PatientID,
					bondRecord.ProgrammerIdentityAddress,
					bondRecord.IdentityAddress,
					bondRecord.IdentityResolvingKey,
					bondRecord.LongTermKey,
					bondRecord.EncryptedDiversifier,
					bondRecord.RandomValue,
					bondRecord.SerialNumber
				);
			}
		}

		/// <summary>
		/// Patient is not part of the filter, so the keys change in this pair's rows for every
		/// patient.
		/// </summary>
		public bool UpdateBonds(IBleDeviceIdentity programmerIdentity, IBleDeviceIdentity aidIdentity) {
			var bondRecord = new SQLiteBondDataRecord(programmerIdentity, aidIdentity);

			return 0 < ExecuteNonQuery(@"
				UPDATE BOND
				SET IdentityResolvingKey = ?, LongTermKey = ?, EncryptedDiversifier = ?, RandomValue = ?
				WHERE ProgrammerIdentityAddress = ? AND IdentityAddress = ?
			",
				bondRecord.IdentityResolvingKey,
				bondRecord.LongTermKey,
				bondRecord.EncryptedDiversifier,
				bondRecord.RandomValue,
				bondRecord.ProgrammerIdentityAddress,
				bondRecord.IdentityAddress
			);
		}

		public bool DeleteBonds(IBleDeviceIdentity programmerIdentity, IBleDeviceIdentity aidIdentity) {
			return 0 < ExecuteNonQuery(@"DELETE FROM BOND WHERE ProgrammerIdentityAddress = ? AND IdentityAddress = ?",
				programmerIdentity.IdentityAddress.Value.ToSQLiteIdentityAddress(),
				aidIdentity.IdentityAddress.Value.ToSQLiteIdentityAddress()
			);
		}

		/// <summary>
		/// Removes the device's rows for every programmer and every patient.
		/// </summary>
		public bool DeleteAllAidBondsAcrossProgrammersForDevice(IBleDeviceIdentity aidIdentity) {
			return 0 < ExecuteNonQuery(@"DELETE FROM BOND WHERE IdentityAddress = ?",
				aidIdentity.IdentityAddress.Value.ToSQLiteIdentityAddress()
			);
		}

		/// <summary>
		/// Only version DB_VERSION is accepted, and any other stored version throws instead of
		/// being converted.
		/// </summary>
		public void Migrate() {
			int oldVersion = ExecuteScalar<int>("SELECT Version FROM DBVERSION");

			if (oldVersion == DB_VERSION) {
				return;
			}

			throw new NotImplementedException($"Unable to migrate BLE bond database from version {oldVersion} to {DB_VERSION} ({ConnectionProvider.Path}).");
		}
	}

	public static class SQLiteBleBondDataProviderExtensions {
		/// <summary>
		/// The cast keeps all 64 bits, so ToDeviceAddress gives back the same address, and a value
		/// with the top bit set is stored as a negative number.
		/// </summary>
		public static long ToSQLiteIdentityAddress(this PRINOZO.Common.ComponentFramework.Data.DeviceAddress deviceAddress) {
			return (long)deviceAddress.ToUInt64();
		}

		public static PRINOZO.Common.ComponentFramework.Data.DeviceAddress ToDeviceAddress(this long sqliteIdentityAddress) {
			return new PRINOZO.Common.ComponentFramework.Data.DeviceAddress((ulong)sqliteIdentityAddress);
		}
	}
}
