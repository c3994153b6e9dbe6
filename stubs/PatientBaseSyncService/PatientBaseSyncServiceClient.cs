// Stand-in for the PatientBase sync service's client library (continued): the service (a Windows
// service of the standalone office system, not in this source) keeps the registry of patient
// databases and synchronizes them with the cloud. Here the service runs in process; its registry of
// databases (the entries and their states) is kept, as the service keeps it across restarts, in
// Databases.json in the data folder; the sync interval and the connection settings (from
// PROFIT_PATIENTBASE_SQLSERVER and PROFIT_PATIENTBASE_*_USER/_PASSWORD where set) in memory, and the
// sync client records the sync progress it is told of. There is no cloud: company keys are refused,
// cloud credentials are not accepted, the cloud has no users and no rows to download, and
// provisioning or syncing a database throws. Only the members the PatientBase code calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace Zenrovio.PatientBase.Sync.Service.gRPC
{
    public static partial class PatientBaseConfigServiceClient
    {
        private static readonly List<DatabaseSettingsInfo> Entries = File.Exists(RegistryFile)
            ? JsonSerializer.Deserialize<List<DatabaseSettingsInfo>>(File.ReadAllText(RegistryFile)) : new List<DatabaseSettingsInfo>();

        private static string RegistryFile => Path.Combine(PatientBaseDataFilesFolder, "Databases.json");

        public static string PatientBaseConfigFolder => System.IO.Path.GetDirectoryName(PatientBaseDataFilesFolder.TrimEnd('\\', '/'));
        public static string SqlServerInstanceName => Setting("SQLSERVER") ?? @"(local)\PATIENTBASE";
        public static string BaseConnectionString => "Data Source={0};Initial Catalog={1};User ID={2};Password={3}";
        public static int DatabaseCommandTimeout => 30;
        public static int SyncInterval { get; set; }
        public static string AccountUsername => Setting("USER");
        public static string AccountPassword => Setting("PASSWORD");
        public static string SyncAccountUsername => Setting("SYNC_USER");
        public static string SyncAccountPassword => Setting("SYNC_PASSWORD");
        public static string AdminAccountUsername => Setting("ADMIN_USER");
        public static string AdminAccountPassword => Setting("ADMIN_PASSWORD");

        public static IEnumerable<DatabaseSettingsInfo> Databases { get { lock (Entries) return Entries.ToList(); } }

        /// <summary>The entries in the default data folder (no location of their own).</summary>
        public static IEnumerable<DatabaseSettingsInfo> DatabasesInLocation => Databases.Where(d => d.DbLocation == null);

        public static string ActiveDatabaseName => Databases.FirstOrDefault(d => d.Status == DbStatus.Active)?.Name;

        public static void AddDatabaseEntry(string name) => Add(name, null, DbStatus.Create);

        public static void AddEntryForExistingDatabase(string name, string location) => Add(name, location, DbStatus.Created);

        public static void MarkDatabaseForUse(string name) => SetStatus(name, DbStatus.Use);

        /// <summary>Makes the named database the active one; the one active before becomes Created.</summary>
        public static void ActivateDatabase(string name)
        {
            lock (Entries)
            {
                foreach (var entry in Entries.Where(e => e.Status == DbStatus.Active))
                {
                    entry.Status = DbStatus.Created;
                }
                if (!Entries.Any(e => e.Name == name))
                {
                    Entries.Add(new DatabaseSettingsInfo { Name = name });
                }
                SetStatus(name, DbStatus.Active);
            }
        }

        public static void RemoveCreateStatusDatabaseEntry()
        {
            lock (Entries) { Entries.RemoveAll(e => e.Status == DbStatus.Create); Save(); }
        }

        public static void RemoveDatabaseEntry(string name, string location)
        {
            lock (Entries) { Entries.RemoveAll(e => e.Name == name && e.DbLocation == location); Save(); }
        }

        public static void RemoveAllDatabaseEntries()
        {
            lock (Entries) { Entries.Clear(); Save(); }
        }

        public static string StripPasswordFromConnectionString(string connectionString) =>
            connectionString == null ? null : Regex.Replace(connectionString, @"(?i)\b(password|pwd)\s*=[^;]*;?", string.Empty);

        private static string Setting(string name) => Environment.GetEnvironmentVariable("PROFIT_PATIENTBASE_" + name);

        private static void Add(string name, string location, DbStatus status)
        {
            lock (Entries) { Entries.Add(new DatabaseSettingsInfo { Name = name, DbLocation = location, Status = status }); Save(); }
        }

        private static void SetStatus(string name, DbStatus status)
        {
            lock (Entries)
            {
                foreach (var entry in Entries.Where(e => e.Name == name))
                {
                    entry.Status = status;
                }
                Save();
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(PatientBaseDataFilesFolder);
            File.WriteAllText(RegistryFile, JsonSerializer.Serialize(Entries));
        }
    }

    /// <summary>What a validated company key hands back.</summary>
    public class ValidationData
    {
        public Guid CompanyId { get; set; }
        public Guid MachineId { get; set; }
        public string EncryptionKey { get; set; }
        public string DatabaseVersion { get; set; }
    }

    /// <summary>A patient database the service knows of.</summary>
    public class DatabaseSettingsInfo
    {
        public string Name { get; set; }
        public string DbLocation { get; set; }
        public DbStatus Status { get; set; }
    }

    public class PatientBaseSyncServiceClient
    {
        private static readonly Dictionary<string, List<SyncProgressItem>> Progress = new Dictionary<string, List<SyncProgressItem>>();

        public string GetEnvironment() => string.Empty;

        /// <summary>No cloud: every key is refused.</summary>
        public KeyValidation ValidateMachineKey(string companyId, string machineKey, string databaseVersion) =>
            new KeyValidation { Result = ValidationResult.KeyValidation };

        public bool CheckUserCredentials(Guid companyId, string username, string password) => false;

        public bool IsUsernameAvailable(Guid companyId, string username) => true;

        public List<ConflictUserData> GetUserConflicts(Guid companyId, string connectionString) => new List<ConflictUserData>();

        public int GetInitialDownloadRowCount(Guid companyId) => 0;

        public void AcceptCloudInvitation(string connectionString, Guid companyId, Guid machineId) => throw NoCloud();

        public void Provision(string connectionString, Guid companyId, Guid machineId) => throw NoCloud();

        public void DoInitialSync(string connectionString, Guid companyId, Guid machineId) => throw NoCloud();

        public void SyncNow() => throw NoCloud();

        public void CancelSync()
        {
        }

        public void ResetSyncSettings()
        {
            lock (Progress) Progress.Clear();
        }

        /// <summary>Records a step of a database's sync; a step recorded again replaces the earlier record.</summary>
        public void AddSyncProgress(string connectionString, SyncProgress progress, bool isComplete)
        {
            lock (Progress)
            {
                if (!Progress.TryGetValue(connectionString, out var items))
                {
                    Progress[connectionString] = items = new List<SyncProgressItem>();
                }
                items.RemoveAll(i => i.Progress == progress);
                items.Add(new SyncProgressItem { Progress = progress, IsComplete = isComplete, LastModifiedDate = DateTime.UtcNow.ToBinary() });
            }
        }

        public List<SyncProgressItem> GetSyncProgress(string connectionString)
        {
            lock (Progress)
            {
                return Progress.TryGetValue(connectionString, out var items) ? items.ToList() : new List<SyncProgressItem>();
            }
        }

        private static InvalidOperationException NoCloud() => new InvalidOperationException("The PatientBase cloud sync service is not available.");
    }

    /// <summary>
    /// The sync service itself. Here it runs in this process, so it is running while the process
    /// runs; a restart drops the sync progress it kept.
    /// </summary>
    public static class PatientBaseSyncServiceHost
    {
        public static System.ServiceProcess.ServiceControllerStatus Status => System.ServiceProcess.ServiceControllerStatus.Running;

        public static void Restart() => new PatientBaseSyncServiceClient().ResetSyncSettings();
    }
}

namespace Zenrovio.PatientBase.Sync.Service.Interface
{
    /// <summary>The steps of a synchronization, in the order they are shown.</summary>
    public enum SyncProgress
    {
        NotStarted,
        Connected,
        InitialDownload,
        Downloading,
        MergeData,
        SyncingLocalChanges,
        CompleteProcess,
        Complete,
        Failure,
    }

    public class SyncProgressItem
    {
        public SyncProgress Progress { get; set; }
        public bool IsComplete { get; set; }
        public string Message { get; set; }
        /// <summary>A DateTime in its binary form (DateTime.ToBinary).</summary>
        public long LastModifiedDate { get; set; }
        public int BatchSize { get; set; }
        public int LocalBatchSpooledCount { get; set; }
        public int LocalBatchAppliedCount { get; set; }
        public int RemoteBatchSpooledCount { get; set; }
        public int RemoteBatchAppliedCount { get; set; }
        public int RemoteChangesAppliedCount { get; set; }
    }

    /// <summary>A user found both in the local database and in the cloud.</summary>
    public class ConflictUserData
    {
        public Guid Id { get; set; }
        public Guid RemoteId { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Active { get; set; }
        public int Role { get; set; }
        public ConflictType ConflictType { get; set; }
        public UserSource UserSource { get; set; }
    }
}
