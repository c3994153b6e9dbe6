using System;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Lifecycle operations for the patient database on SQL Server: create, encrypt, back up,
    /// restore and drop.
    /// </summary>
    public interface IPatientBaseSqlServer
    {
        /// <summary>
        /// Get the full path name for the database
        /// </summary>
        string DbLocation { get; }

        /// <summary>
        /// The database name 
        /// </summary>
        string DbName { get; }

        /// <summary>
        /// Get the status of the current database.
        /// </summary>
        DbStatus DbStatus { get; }

        /// <summary>
        /// Indicates whether the database has loaded data from another source;
        /// i.e. has been synced up from the cloud or imported from a local database.
        /// 
        /// This is needed because there's a chance that upgrading syncing data can fail,
        /// which would then leave the database unusable.
        /// </summary>
        bool ErrorLoadingData { get; }

        /// <summary>
        /// Create the underlying database and create the database objects.
        /// </summary>
        /// <param name="databaseName">Name of database to create (or null for default)</param>
        void CreateDatabase(string databaseName);

        /// <summary>
        /// Update the schema to the latest version defined
        /// by the current version of the application.
        /// 
        /// This should be called only after the database is corrupt at the start of the
        /// application.  The database can be corrupt if an upgrade failed in
        /// a previous run, and in that case, the best approach is usually to
        /// simply delete the database and recreate onward.
        /// </summary>
        /// <param name="databaseName">the database to update</param>
        void UpdateSchemaToLatestVersion(string databaseName);

        /// <summary>
        /// Add the default admin table to the DB
        /// </summary>
        /// <param name="databaseName">the database</param>
        /// <param name="adminUsername">database admin username</param>
        /// <param name="adminPassword">database admin password</param>
        /// <param name="adminFirstName">admin first name</param>
        /// <param name="adminLastName">admin last name</param>
        void AddAdminUser(string databaseName, string adminUsername, string adminPassword, string adminFirstName, string adminLastName);

        /// <summary>
        /// Add encryption to the DB
        /// </summary>
        /// <param name="databaseName">name of the database</param>
        /// <param name="encryptionKey">the encryption key for client data</param>
        void AddEncryption(string databaseName, string encryptionKey);

        /// <summary>
        /// Drop the database with the given name.
        /// </summary>
        /// <param name="databaseName">Name of the database to drop</param>
        void DropDatabase(string databaseName);

        /// <summary>
        /// Perform a reset of the database
        /// Should be combined with a bulk insert.
        /// </summary>
        /// <param name="companyId">the company ID of the database</param>
        /// <param name="machineKey">The machine install key for this client</param>
        /// <param name="encryptionKey">the encryption key for this database</param>
        /// <param name="databaseName">name of the database</param>
        void PrepareForInitialSync(Guid companyId, Guid machineKey, string encryptionKey, string databaseName);

        /// <summary>
        /// Remove all rows from the tables that are being imported from the old ProFit format.
        /// </summary>
        /// <param name="companyId">the company for this local database</param>
        /// <param name="encryptionKey">the encryption key for the imported database</param>
        void PrepareForImport(Guid companyId, string encryptionKey);

        /// <summary>
        /// Taking the passed in database and tagging it as being ready
        /// to be used.  It leaves the previous cloud enabled database active
        /// on the system, until the new one is tagged as active.
        /// Then we can safely delete the old one.
        /// </summary>
        /// <param name="databaseName">the backup database name.</param>
        void SetAsCloudEnabled(string databaseName);

        /// <summary>
        /// Back up the current database.
        /// </summary>
        /// <param name="databaseName">The database abckup name</param>
        /// <returns>The file id of the backup file</returns>
        string DoBackup(string databaseName);

        /// <summary>
        /// Restore from a backup file
        /// Called from the sync framework
        /// </summary>
        /// <param name="databaseName">backup database name.</param>
        void DoRestore(string databaseName);

        /// <summary>
        /// Restore database from a backup of the file.
        /// </summary>
        /// <param name="databaseFileName">The path to the backup file name</param>
        /// <param name="databaseName">the name of the database to create</param>
        void DoRestore(string databaseFileName, string databaseName);
    }
}
