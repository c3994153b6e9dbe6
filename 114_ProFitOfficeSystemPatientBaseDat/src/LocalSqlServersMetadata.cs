/*
 * Finds the local SQL Server instances whose registry names start with PATIENTBASE and keeps them
 * in a shared dictionary. It reads the instance names from both the 32-bit and 64-bit registry
 * views and maps each matching name to a key (8, 14 or 19), a data subfolder and a compatibility
 * level. It then tries to log into each instance and marks as default the one whose name matches
 * the configured instance name. It loads the database list for each instance. RefreshAllServers
 * then uses that dictionary to pick the default instance, the earlier-version instances below it,
 * and the one holding a database that can be upgraded. The static _servers field is filled once
 * when the type is initialized and again by every refresh, including the one run by the
 * singleton's constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using ProFit.OfficeSystem.PatientBase.Data.Properties;
using Sync = Zenrovio.PatientBase.Sync;

namespace ProFit.OfficeSystem.PatientBase.Data
{
	/// <summary>
	/// The LocalSqlServerMetadata class enumerates all LocalSqlServerServer metadata attributes on a computer.
	/// LocalSqlServerMetadata utilizes the gRPC clients to get information/settings about the Sql Server Instances.
	/// </summary>
	public class LocalSqlServersMetadata
	{
		/// <summary>
		/// The instance variable is a singleton of LocalSqlServerMetadata
		/// </summary>
		static LocalSqlServersMetadata _instance = null;
		/// <summary>
		/// Returns true when no instances were found, or when the highest-keyed instance is not the
		/// configured default (the only case where IsPreUpgradedDefaultSqlServerInstance is set).
		/// For example, with keys 8 and 19 where the configured name matches key 8, instance 19 is
		/// flagged and this returns true. It reads the static _servers, so it reflects the most
		/// recent refresh.
		/// </summary>
		public static bool LatestSqlServerInstanceNotInstalled()
		{
			if (_servers.Count > 0)
			{
				return _servers.Values.Any(x => x.IsPreUpgradedDefaultSqlServerInstance == true);
			}
			else 
			{
				return true;
			}
		}

		/// <summary>
		/// Initializes a new instance of class LocalSqlServerMetadata
		/// </summary>
		LocalSqlServersMetadata() => RefreshAllServers();
		/// <summary>
		/// Gets the singleton instance of the class LocalSqlServerMetadata
		/// </summary>
		public static LocalSqlServersMetadata Instance
		{
			get
			{
				// Built on first access; the constructor runs a full refresh, which throws
				// InvalidOperationException if no default instance is found, leaving _instance
				// null so the next access tries again.
				if (_instance == null)
				{
					_instance = new LocalSqlServersMetadata();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Rebuilds every derived property in a fixed order.
		/// GetNextInstanceWhichHasValidUpgradableDatabase reads FirstNext… and SecondNext…, so
		/// those two must be assigned before it runs. If no default instance exists, the method
		/// throws after Servers and DefaultServer are replaced, and the three later properties keep
		/// their values from the previous refresh.
		/// </summary>
		public void RefreshAllServers()
		{
			// Replaces the shared static dictionary, so LatestSqlServerInstanceNotInstalled also
			// sees the new scan.
			_servers = GetLocalSqlServerInstanceWithDatabaseDictionary();
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary().RefreshAllServers() - Instance count returned: {_servers.Count}.");

			Servers = _servers;
			// The comparison with true is needed because IsDefaultSqlServerInstance is a nullable
			// bool.
			DefaultServer = Servers.Values.FirstOrDefault(x => x.IsDefaultSqlServerInstance == true);
			if(DefaultServer == null)
            {
				throw new InvalidOperationException("There are no Sql Server instances marked as Default.");
            }
			
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary().RefreshAllServers().FirstNextAvailableEarlierVersionSqlInstance.");
			// Walks down from the default's key. With instances at keys 8, 14 and 19 and a default
			// at 19, this gives 14, and the second lookup below gives 8.
			FirstNextAvailableEarlierVersionSqlInstance = GetNextAvailableEarlierVersionSqlInstance(Servers, DefaultServer.Key);
			
			if(FirstNextAvailableEarlierVersionSqlInstance != null)
            {
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary().RefreshAllServers().FirstNextAvailableEarlierVersionSqlInstance.Key: {FirstNextAvailableEarlierVersionSqlInstance.Key}.");
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary().RefreshAllServers().SecondNextAvailableEarlierVersionSqlInstance.");
				SecondNextAvailableEarlierVersionSqlInstance = GetNextAvailableEarlierVersionSqlInstance(Servers, FirstNextAvailableEarlierVersionSqlInstance.Key);
				
			}
			else
            {
				// Cleared explicitly so a value from an earlier refresh is not left behind when
				// there is no first earlier instance.
				SecondNextAvailableEarlierVersionSqlInstance = null;
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary().RefreshAllServers().SecondNextAvailableEarlierVersionSqlInstance is NULL.");
			}
			
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary().RefreshAllServers().NextInstanceWhichHasValidUpgradableDatabase.");
			NextInstanceWhichHasValidUpgradableDatabase = GetNextInstanceWhichHasValidUpgradableDatabase();
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary().RefreshAllServers().Completed.");
		}
        /// <summary>
        /// Keyed by the version key assigned in ConstructSqlServerMedata (8, 14 or 19); this is the
        /// same dictionary object as _servers.
        /// </summary>
        public IReadOnlyDictionary<int, ILocalSqlServerMetadata> Servers { get; private set; }
		public ILocalSqlServerMetadata DefaultServer { get; private set; }
		public ILocalSqlServerMetadata FirstNextAvailableEarlierVersionSqlInstance { get; private set; }
		public ILocalSqlServerMetadata SecondNextAvailableEarlierVersionSqlInstance { get; private set; }
		public ILocalSqlServerMetadata NextInstanceWhichHasValidUpgradableDatabase { get; private set; }
		/// <summary>
		/// Gets a dictionary of sql Instances found on the system.
		/// </summary>
		static IReadOnlyDictionary<int, ILocalSqlServerMetadata> _servers = GetLocalSqlServerInstanceWithDatabaseDictionary();

        /// <summary>
        /// Decides which earlier-version instance holds a database worth upgrading. It checks the
        /// first earlier instance when it has databases, and accepts it if exactly one database is
        /// Upgraded, exactly one is UpgradeNeeded, or every database is BackupInProgress. For
        /// example, three databases all in BackupInProgress qualify, while two Upgraded and nothing
        /// else does not. The second earlier instance is examined only when the first has no
        /// databases at all. If the first has databases but fails the test, the result is null.
        /// </summary>
        private ILocalSqlServerMetadata GetNextInstanceWhichHasValidUpgradableDatabase()
		{
			if(FirstNextAvailableEarlierVersionSqlInstance != null)
            {
				var firstNextAvailableEarlierVersionSqlInstanceDbCount = FirstNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count();
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB ILocalSqlServerMetadata GetNextInstanceWhichHasValidUpgradableDatabase().firstNextAvailableEarlierVersionSqlInstanceDbCount: {firstNextAvailableEarlierVersionSqlInstanceDbCount}.");
				if (firstNextAvailableEarlierVersionSqlInstanceDbCount > 0)
				{
					var upgradedDBs = FirstNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count(item => item.Value.DatabaseStatus == Sync.Service.Interface.DbStatus.Upgraded);
					var upgrageInProgress = FirstNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count(item => item.Value.DatabaseStatus == Sync.Service.Interface.DbStatus.UpgradeNeeded);
					var backupInProgressDBs = FirstNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count(item => item.Value.DatabaseStatus == Sync.Service.Interface.DbStatus.BackupInProgress);
					
					// The counts of exactly one are strict: two Upgraded databases fail this test.
					// The backup branch requires at least one database and all databases to be in
					// backup.
					if (upgradedDBs == 1 || upgrageInProgress == 1 || ((backupInProgressDBs > 0 && backupInProgressDBs == firstNextAvailableEarlierVersionSqlInstanceDbCount)))
					{
						return FirstNextAvailableEarlierVersionSqlInstance;
					}
				}
				else if(SecondNextAvailableEarlierVersionSqlInstance != null)
				{
					var secondNextAvailableEarlierVersionSqlInstanceDbCount = SecondNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count();
					BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB ILocalSqlServerMetadata GetNextInstanceWhichHasValidUpgradableDatabase().secondNextAvailableEarlierVersionSqlInstanceDbCount: {secondNextAvailableEarlierVersionSqlInstanceDbCount}.");
					if (secondNextAvailableEarlierVersionSqlInstanceDbCount > 0)
					{
						var upgradedDBs = SecondNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count(item => item.Value.DatabaseStatus == Sync.Service.Interface.DbStatus.Upgraded);
						var upgrageInProgress = SecondNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count(item => item.Value.DatabaseStatus == Sync.Service.Interface.DbStatus.UpgradeNeeded);
						var backupInProgressDBs = SecondNextAvailableEarlierVersionSqlInstance.LocalSqlServerDatabases.Count(item => item.Value.DatabaseStatus == Sync.Service.Interface.DbStatus.BackupInProgress);

						if (upgradedDBs == 1 || upgrageInProgress == 1 || ((backupInProgressDBs > 0 && backupInProgressDBs == secondNextAvailableEarlierVersionSqlInstanceDbCount)))
						{
							return SecondNextAvailableEarlierVersionSqlInstance;
						}
					}
				}
			}

			// Reached when no earlier instance exists, when neither qualifies, or when the first
			// has databases but fails the test.
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB ILocalSqlServerMetadata GetNextInstanceWhichHasValidUpgradableDatabase() is returning NULL.");
			return null;
		}
		/// <summary>
		/// Returns the instance with the highest key below serverKey, searching down to key 8
		/// inclusive. A serverKey of 8 or lower skips the loop and returns null. A serverKey of 19
		/// with only 8 present returns the key-8 instance after checking 18 down to 9.
		/// </summary>
		private static ILocalSqlServerMetadata GetNextAvailableEarlierVersionSqlInstance(IReadOnlyDictionary<int, ILocalSqlServerMetadata> servers, int serverKey)
		{
			for (var i = serverKey - 1; i >= 8; i--)
            {
				if(servers.ContainsKey(i))
				{
					return servers[i];
				}
			}
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB ILocalSqlServerMetadata GetNextAvailableEarlierVersionSqlInstance is returning NULL.");
			return null;
		}

		/// <summary>
		/// Builds the instance dictionary from the registry value names under the SQL
		/// instance-names key. Both registry views are read because an instance may be registered
		/// in either. A key already present is not replaced, so when the same key appears in both
		/// views the 32-bit entry is kept.
		/// </summary>
		private static Dictionary<int, ILocalSqlServerMetadata> GetLocalSqlServerInstanceDictionary()
        {
            var is64Bit = Environment.Is64BitOperatingSystem;
            var listInstance = false;
            var listInstance2014 = false;
            var listInstance2019 = false;

            var patientBaseInstanceName = "PATIENTBASE";
            var sql2014NamedInstance = "2014";
            var sql2019NamedInstance = "2019";

            var baseKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            var sqlKey32 = baseKey32.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
			
            var baseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var sqlKey64 = baseKey64.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");

            var versionKey = baseKey64.OpenSubKey(@"\\HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProductName");

            var sqlInstanceDictionary = new Dictionary<int, ILocalSqlServerMetadata>();
            var localSqlInstance = new LocalSqlServerMetadata();

            if (sqlKey32 != null)
            {
                foreach (var sqlInstance in sqlKey32.GetValueNames())
                {
                    // Matching rules: "PATIENTBASE" starts and ends with the base name and maps to
                    // key 8. "PATIENTBASE2014" and "PATIENTBASE2019" start with it and contain the
                    // year, mapping to keys 14 and 19. A name that satisfies several tests is
                    // constructed once per test.
                    var startsWithInstanceName = sqlInstance.StartsWith(patientBaseInstanceName);
                    listInstance = sqlInstance.EndsWith(patientBaseInstanceName);
                    listInstance2014 = sqlInstance.Contains(sql2014NamedInstance);
                    listInstance2019 = sqlInstance.Contains(sql2019NamedInstance);

                    if (startsWithInstanceName && listInstance)
                    {
						BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata - GetLocalSqlServerInstanceDictionary() - Key32 - ConstructSqlServerMedata: listInstance && listInstance2008 = true.");
						_ = ConstructSqlServerMedata(sqlInstanceDictionary, sqlInstance, "Data", 8, 100);
                    }

					if (startsWithInstanceName && listInstance2014)
                    {
						BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata - GetLocalSqlServerInstanceDictionary() - Key32 - ConstructSqlServerMedata: listInstance && listInstance2014 = true.");
						_ = ConstructSqlServerMedata(sqlInstanceDictionary, sqlInstance, "Data_2014", 14, 120);
                    }

					if (startsWithInstanceName && listInstance2019)
                    {
						BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata - GetLocalSqlServerInstanceDictionary() - Key32 - CConstructSqlServerMedata: listInstance && listInstance2019 = true.");
						_ = ConstructSqlServerMedata(sqlInstanceDictionary, sqlInstance, "Data_2019", 19, 150);
                    }
				}
				// Both keys are closed here, after enumeration, since value names are no longer
				// needed.
				sqlKey32?.Close();
                baseKey32?.Close();
            }

            if (sqlKey64 != null)
            {
				foreach (var sqlInstance in sqlKey64.GetValueNames())
				{
					var startsWithInstanceName = sqlInstance.StartsWith(patientBaseInstanceName);
					listInstance = sqlInstance.EndsWith(patientBaseInstanceName);
					listInstance2014 = sqlInstance.Contains(sql2014NamedInstance);
					listInstance2019 = sqlInstance.Contains(sql2019NamedInstance);

					if (startsWithInstanceName && listInstance)
					{
						BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata - GetLocalSqlServerInstanceDictionary() - Key64 - ConstructSqlServerMedata: listInstance && listInstance2008 = true.");
						_ = ConstructSqlServerMedata(sqlInstanceDictionary, sqlInstance, "Data", 8, 100);
					}

					if (startsWithInstanceName && listInstance2014)
					{
						BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata - GetLocalSqlServerInstanceDictionary() - Key64 - CConstructSqlServerMedata: listInstance && listInstance2014 = true.");
						_ = ConstructSqlServerMedata(sqlInstanceDictionary, sqlInstance, "Data_2014", 14, 120);
					}

					if (startsWithInstanceName && listInstance2019)
					{
						BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata - GetLocalSqlServerInstanceDictionary() - Key64 - CConstructSqlServerMedata: listInstance && listInstance2019 = true.");
						_ = ConstructSqlServerMedata(sqlInstanceDictionary, sqlInstance, "Data_2019", 19, 150);
					}
				}
				sqlKey64?.Close();
                baseKey64?.Close();
            }

			// The highest key is the newest version found. If it is not the configured default, it
			// is flagged as pre-upgraded; LatestSqlServerInstanceNotInstalled reads this flag. The
			// cast to the concrete class is needed to set it.
			if (sqlInstanceDictionary.Count > 0)
			{
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata sqlInstanceDictionary[sqlInstanceDictionary.Keys.Max()].LocalSqlServerName: {sqlInstanceDictionary[sqlInstanceDictionary.Keys.Max()].LocalSqlServerName}.");
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata sqlInstanceDictionary[sqlInstanceDictionary.Keys.Max()].IsDefaultSqlServerInstance: {sqlInstanceDictionary[sqlInstanceDictionary.Keys.Max()].IsDefaultSqlServerInstance}.");
				if (sqlInstanceDictionary[sqlInstanceDictionary.Keys.Max()].IsDefaultSqlServerInstance == false)
				{
					((LocalSqlServerMetadata)sqlInstanceDictionary[sqlInstanceDictionary.Keys.Max()]).IsPreUpgradedDefaultSqlServerInstance = true;
				}
			}
			
			return sqlInstanceDictionary;
		}
		/// <summary>
		/// Creates the metadata for one instance and adds it under sqlServerInstanceKey unless that
		/// key is already used. It prefixes the registry name with "(local)\" to form the server
		/// name and records whether a login to master succeeded. A SqlException whose first error
		/// number is -1 or 2 is recorded as a failed connection; any other SqlException propagates
		/// out of the registry scan and the refresh.
		/// </summary>
		private static LocalSqlServerMetadata ConstructSqlServerMedata(Dictionary<int, ILocalSqlServerMetadata> sqlInstanceDictionary, string localSqlServerName, string dataSubFolder, int sqlServerInstanceKey, int sqlServerCompatabilityLevel)
        {
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServerMetadata ConstructSqlServerMedata - localSqlServerName: {localSqlServerName}, dataSubFolder: {dataSubFolder}, sqlServerInstanceKey: {sqlServerInstanceKey}, sqlServerCompatabilityLevel: {sqlServerCompatabilityLevel}.");
			LocalSqlServerMetadata localSqlInstance;
			bool? isDefaultSqlServerInstance = null;
			var canConnectToLocalSqlInstanceInstance = true;
			int? lastConnectionAttemptErrorCode = null;
			int? lastConnectionAttemptErrorCount = null;

			localSqlServerName = $"(local)\\" + localSqlServerName;
			try
            {
				// A false result without an exception falls through to the block below, which
				// records error code 18456.
				canConnectToLocalSqlInstanceInstance = CanWeLogIntoLocalSQLServer(localSqlServerName);
				if (canConnectToLocalSqlInstanceInstance == true)
				{
					canConnectToLocalSqlInstanceInstance = true;
					BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.CanWeConnectToLocalSqlInstance - Sql instance {localSqlServerName} connection to server successful.");
				}
			}
			catch (SqlException sqlException)
			{
				if (sqlException.Errors.Count > 0 && sqlException.Errors[0].Number == -1)
                {
					canConnectToLocalSqlInstanceInstance = false;
					lastConnectionAttemptErrorCode = sqlException.Errors[0].Number;
					lastConnectionAttemptErrorCount = sqlException.Errors.Count;

					BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.CanWeConnectToAllLocalSqlInstances - Sql instance {localSqlServerName} connection to server unsuccessful - ConnectionAttemptErrorCode = {lastConnectionAttemptErrorCode}.");
                }
				else if (sqlException.Errors.Count > 0 && sqlException.Errors[0].Number == 2)
				{
					canConnectToLocalSqlInstanceInstance = false;
					lastConnectionAttemptErrorCode = sqlException.Errors[0].Number;
					lastConnectionAttemptErrorCount = sqlException.Errors.Count;

					BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.CanWeConnectToAllLocalSqlInstances - Sql instance {localSqlServerName} connection to server unsuccessful - ConnectionAttemptErrorCode = {lastConnectionAttemptErrorCode} Exception: {sqlException}.");
				}
				else
				{
					throw sqlException;
				}
			}

			if (canConnectToLocalSqlInstanceInstance == false)
			{
				// Any failed connection not recorded with error 2 is overwritten with code 18456
				// and count 1. This covers both the -1 case and a plain false login result.
				if (lastConnectionAttemptErrorCode != 2)
                {
					canConnectToLocalSqlInstanceInstance = false;
					lastConnectionAttemptErrorCode = 18456;
					lastConnectionAttemptErrorCount = 1;

					BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.CanWeConnectToAllLocalSqlInstances - Sql instance {localSqlServerName} connection to {Sync.Service.gRPC.PatientBaseConfigServiceClient.AccountUsername} unsuccessful - ConnectionAttemptErrorCode = {lastConnectionAttemptErrorCode}.");
				}
			}

			// Default is decided by a case-insensitive match of the full "(local)\NAME" string
			// against the configured instance name. Every constructed entry therefore gets true or
			// false, never null.
			if(localSqlServerName.ToLowerInvariant() == Sync.Service.gRPC.PatientBaseConfigServiceClient.SqlServerInstanceName.ToLowerInvariant() )
            {
				isDefaultSqlServerInstance = true;
			}
			else
			{
				isDefaultSqlServerInstance = false;
			}
			
			// The data folder is the configured folder plus the subfolder. For example, a
			// configured folder of C:\PB with "Data_2019" gives C:\PB\Data_2019.
			// GetDatabasesOnSqlInstance later reverses this to find the subfolder name.
			localSqlInstance = new LocalSqlServerMetadata
			{
				LocalSqlServerName = localSqlServerName,
				LocalSqlServerDataFolderLocation = string.Format(CultureInfo.InvariantCulture, @"{0}\" + dataSubFolder, Sync.Service.gRPC.PatientBaseConfigServiceClient.PatientBaseConfigFolder),
				CanConnectToThisLocalSqlServer = canConnectToLocalSqlInstanceInstance,
				ConnectionAttemptErrorCode = lastConnectionAttemptErrorCode,
				ConnectionAttemptErrorCount = lastConnectionAttemptErrorCount,
				LocalSqlServerDatabaseCompatabliltySetting = sqlServerCompatabilityLevel,
				IsDefaultSqlServerInstance = isDefaultSqlServerInstance,
				Key = sqlServerInstanceKey
			};
			
			// The first instance added for a key wins. A later match for the same key is still
			// connected to and logged, but it is discarded.
			if (!sqlInstanceDictionary.ContainsKey(sqlServerInstanceKey))
			{
				sqlInstanceDictionary.Add(sqlServerInstanceKey, localSqlInstance);
			}
			
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary() - Added Sql Server {localSqlServerName} Instance to Dictionary.");
			return localSqlInstance;
		}
		
		/// <summary>
		/// Returns the registry-derived instances after asking each one to reload its database
		/// list, so the Servers dictionary already carries database statuses when RefreshAllServers
		/// evaluates upgrade candidates.
		/// </summary>
		private static IReadOnlyDictionary<int, ILocalSqlServerMetadata> GetLocalSqlServerInstanceWithDatabaseDictionary()
        {
			var dictionaryMetadataOnly = new Dictionary<int, ILocalSqlServerMetadata>();
			dictionaryMetadataOnly = GetLocalSqlServerInstanceDictionary();
			
			BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary() - sqlInstanceDictionary count: {dictionaryMetadataOnly.Count}.");

			foreach (var sqlInstance in dictionaryMetadataOnly)
			{
				sqlInstance.Value.RefreshDatabaseList(); 
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetLocalSqlServerInstanceDictionary() - RefreshDatabaseList for sql server: {sqlInstance.Value.LocalSqlServerName} refreshed {sqlInstance.Value.LocalSqlServerDatabases.Count()} Databases.");
			}
			
			return dictionaryMetadataOnly;
		}

		/// <summary>
		/// Logs into master with the regular account credentials from the configuration client.
		/// Connection failures surface as SqlException, which ConstructSqlServerMedata handles.
		/// </summary>
		private static bool CanWeLogIntoLocalSQLServer(string sqlServerInstanceName)
		{
			var sqlHelper = new SqlPatientBaseDataProvider(GetConnectionStringToMasterDatabase(Sync.Service.gRPC.PatientBaseConfigServiceClient.AccountUsername, Sync.Service.gRPC.PatientBaseConfigServiceClient.AccountPassword, sqlServerInstanceName));
			return sqlHelper.IsDatabaseAvailable();
		}
		/// <summary>
		/// Lists the user databases on one instance in two phases. When the instance is reachable,
		/// it queries sizes and dates as the admin account, then reads cloud, modification and
		/// machine details per database. It then adds the configuration's newly created database if
		/// the instance is the default one. An unreachable instance can therefore still return that
		/// created database.
		/// </summary>
		internal static Dictionary<string, ILocalDatabaseMetadata> GetDatabasesOnSqlInstance(ILocalSqlServerMetadata localSqlServer)
		{
			// Sizes come from sys.master_files page counts times 8 divided by 1024. For example,
			// 1280 pages gives 10.00 MB, summed over all files of a database. The four system
			// databases are excluded.
			var sqlCommand =
			@"
				WITH A AS
					(
					SELECT
						[DBN].[DatabaseName],
						[SDB].[database_id],
						[SDB].[create_date],
						SizeInMB = CAST(((SUM([MF].[Size])* 8) / 1024.0) AS DECIMAL(18,2))
					FROM
						sys.master_files AS MF
						CROSS APPLY(VALUES(DB_NAME(MF.database_id))) AS DBN (DatabaseName)
						JOIN sys.databases AS SDB ON [SDB].[database_id] = [MF].[database_id]
					WHERE
						[DBN].[DatabaseName] NOT IN ('master','model','msdb','tempdb')
					GROUP BY
						[DBN].[DatabaseName],
						[SDB].[database_id],
						[SDB].[create_date]
					)
				SELECT DISTINCT
					[A].[DatabaseName],
					[DatabaseId] = [A].[database_id],
					[CreateDate] = [A].[create_date],
					[DatabaseSizeInMB] = SUM([A].[SizeInMB]) OVER (PARTITION BY [A].[DatabaseName])
				FROM
					A;";

			var databaseDictionary = new Dictionary<string, ILocalDatabaseMetadata>();
			var sqlConnection = new SqlConnection(GetConnectionStringToDatabase(Sync.Service.gRPC.PatientBaseConfigServiceClient.AdminAccountUsername, Sync.Service.gRPC.PatientBaseConfigServiceClient.AdminAccountPassword, "Master", localSqlServer.LocalSqlServerName));
			var dbSettings = Sync.Service.gRPC.PatientBaseConfigServiceClient.Databases;

			var bpConfig = Sync.Service.gRPC.PatientBaseConfigServiceClient.PatientBaseConfigFolder;
			// Recovers the subfolder name by removing the configured folder and every backslash.
			// For example, C:\PB\Data_2014 with C:\PB configured gives "Data_2014". "Data" becomes
			// null so it matches configuration entries whose DbLocation is null.
			var localDataFolderLocation = localSqlServer.LocalSqlServerDataFolderLocation.Replace(bpConfig, "").Replace("\\", "");
			if (localDataFolderLocation == "Data")
			{
				localDataFolderLocation = null;
			}
			
			// Without a successful login at scan time, no query is attempted and only the
			// created-database phase below can add entries.
			if(localSqlServer.CanConnectToThisLocalSqlServer == true)
			{
				using (sqlConnection)
				{
					// First get information about database we have access to and add them to the database dictionary.
					sqlConnection.Open();
					using (var sqlCommandOpen = new SqlCommand(sqlCommand, sqlConnection))
					{
						using (var dataReader = sqlCommandOpen.ExecuteReader())
						{
							while (dataReader.Read())
							{
								// Every database starts as notfound, and keeps that status unless
								// a configuration entry matches in the per-database step.
								var newData = new LocalDatabaseMetadata
								{
									DatabaseName = dataReader.GetString(0),
									DatabaseId = dataReader.GetInt32(1),
									CreateDate = dataReader.GetDateTime(2),
									DatabaseSizeInMB = Convert.ToDouble(dataReader.GetDecimal(3)),
									LastModifiedDate = null,
									IsCloudEnabled = null,
									DatabaseStatus = Sync.Service.Interface.DbStatus.notfound,
									WebAdminComputerFriendlyName = null
								};
								BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata databaseDictionary.Add(newData.DatabaseName, newData) for DatabaseName: {newData.DatabaseName} for Sql Server: {localSqlServer.LocalSqlServerName}.");
								databaseDictionary.Add(newData.DatabaseName, newData);
							}
						}
					}

					// Runs a second query inside each database for its newest object modification
					// date, its SyncWithCloud setting (missing value treated as 0) and the
					// friendly name of the machine named in its MachineId setting (empty string if
					// none).
					foreach (LocalDatabaseMetadata database in databaseDictionary.Values)
					{
						sqlCommand =
						@"
							USE [{0}];

							WITH CTE_MD_CE AS
								(
								SELECT
									MD.LastModifiedDate,
									[IsCloudEnabled] = CAST(ISNULL(DS.[StringValue],'0') AS BIT)
								FROM
									[dbo].[DatabaseSettings] AS DS
									CROSS JOIN
										(
										SELECT
											TOP(1) modify_date AS [LastModifiedDate]
										FROM
											sys.objects
										ORDER BY
											modify_date DESC
										) AS MD
								WHERE
									DS.[SettingName] = 'SyncWithCloud'
								)
							,CTE_CFN AS
								(
								SELECT
									M.[FriendlyName]
								FROM
									[dbo].[Machine] AS M
									JOIN [dbo].[DatabaseSettings] AS DS ON DS.SettingName = 'MachineId'
										AND DS.StringValue = M.MachineID
								)
							SELECT
								M.LastModifiedDate,
								M.IsCloudEnabled,
								[FriendlyName] = ISNULL(N.FriendlyName,'')
							FROM
								CTE_MD_CE AS M
								LEFT JOIN CTE_CFN AS N ON N.FriendlyName IS NOT NULL;";
						// Closing brackets are doubled so the name stays valid inside the [ ] of
						// the USE statement.
						sqlCommand = string.Format(CultureInfo.InvariantCulture, sqlCommand, database.DatabaseName?.Replace("]", "]]"));

						try
						{
							using (var sqlCommandUpdate = new SqlCommand(sqlCommand, sqlConnection))
							{
								using (var dataReaderUpdate = sqlCommandUpdate.ExecuteReader())
								{
									// The status is copied only from a configuration entry that
									// matches both the subfolder location and the name. If the
									// query returns no rows, such as when no SyncWithCloud setting
									// exists, the fields stay null and the status stays notfound.
									while (dataReaderUpdate.Read())
									{
										database.LastModifiedDate = dataReaderUpdate.GetDateTime(0);
										database.IsCloudEnabled = dataReaderUpdate.GetBoolean(1);
										database.WebAdminComputerFriendlyName = dataReaderUpdate.GetString(2);

										var fromConfigDatabase = dbSettings.FirstOrDefault(x => x.DbLocation == localDataFolderLocation && x.Name == database.DatabaseName);
										if(fromConfigDatabase != null)
                                        {
											database.DatabaseStatus = fromConfigDatabase.Status;
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							// Any failure, such as a database without the expected tables, marks
							// only that database as unknown and moves on to the next one.
							BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata.GetDatabasesOnSqlInstance() - ERROR getting status of database {database.DatabaseName}:  {ex}");
							database.DatabaseStatus = Sync.Service.Interface.DbStatus.unknown;
						}
					}

					if (sqlConnection.State == ConnectionState.Open)
						sqlConnection.Close();
				}
			}

			// Next get information about database that have just been added but a connect string to the SQL Sever has not been updated. Add them to the database dictionary.
			var createDb = Sync.Service.gRPC.PatientBaseConfigServiceClient.DatabasesInLocation.Where(db => db.Status == Sync.Service.Interface.DbStatus.created)
									 .FirstOrDefault();
			
			// Only the first configuration entry with status created is considered, only the
			// default instance receives it, and it is skipped if a database of that name was
			// already found. This avoids a duplicate-key exception from Add.
			if (createDb != null && localSqlServer.IsDefaultSqlServerInstance == true && !databaseDictionary.ContainsKey(createDb.Name))
			{
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB if (createDb != null && localSqlServer.IsDefaultSqlServerInstance == true && !databaseDictionary.ContainsKey(createDb.Name)) - All conditions met.");
				// Placeholder values: id 0, and null size and dates, because the database has not
				// been read from the server.
				var newData = new LocalDatabaseMetadata
				{
					DatabaseName = createDb.Name,
					DatabaseId = 0,
					CreateDate = null,
					DatabaseSizeInMB = null,
					LastModifiedDate = null,
					IsCloudEnabled = false,
					DatabaseStatus = createDb.Status,
					WebAdminComputerFriendlyName = null
				};

				databaseDictionary.Add(newData.DatabaseName, newData);
				BasicLogManager.GetLogger(typeof(LocalSqlServersMetadata)).Info($"PB LocalSqlServersMetadata - databaseDictionary.Add()");
			}

			return databaseDictionary;
		}

		/// <summary>
		/// Fills the configured base connection string with instance, database, username and the
		/// password. The password is stored as Base64 ciphertext and decrypted with the key kept in
		/// the project resources. ";Encrypt=False" is appended to every result.
		/// </summary>
		private static string GetConnectionStringToDatabase(string username, string password, string databaseName, string sqlServerInstanceName) =>
			string.Format(CultureInfo.InvariantCulture, Sync.Service.gRPC.PatientBaseConfigServiceClient.BaseConnectionString, sqlServerInstanceName, databaseName, username, Sync.Service.gRPC.PatientBaseSecurityServiceClient.DecryptFromBase64String(password, Convert.FromBase64String(Properties.Resources.EncryptionKey)))
			+ ";Encrypt=False";

		/// <summary>
		/// Used both for login checks and, through GetConnectionStringToDatabase with "Master", for
		/// the database listing queries.
		/// </summary>
		public static string GetConnectionStringToMasterDatabase(string username, string password, string sqlServerInstanceName) => 
			GetConnectionStringToDatabase(username, password, "Master", sqlServerInstanceName);
	}
}
