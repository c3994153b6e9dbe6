#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.PatientBase.Sync.Service.Interface;
#endregion

namespace ProFit.OfficeSystem.PatientBase.Data
{
    /// <summary>
    /// Gateway object for all SQL database functions.
    /// </summary>
    public class SqlDatabaseManager : ISqlDatabaseManager, IConnectToCloud
    {
        #region Class Members

        #region Private Data Members

        /// <summary>
        /// Handles the process of polling the progress of the cloud connection clone operation.
        /// </summary>
        private InitialSyncProgressMonitor _progressMonitor;
        /// <summary>
        /// The cloud database being cloned.
        /// </summary>
        private IPatientBaseSqlServer _initialCloudDatabase;
        private IImportEngine _importEngine;
        private CloudDatabaseCreateData _cloudDatabaseCreateData;
        #endregion

        #region Public Events

        /// <summary>
        /// Fired when sync progress items are polled from the web service.
        /// </summary>
        public event EventHandler<SyncProgressEventArgs> InitialSyncProgress;

        /// <summary>
        /// Fired when import progress items are received from the import engine.
        /// </summary>
        public event EventHandler<ImportProgressEventArgs> ImportProgress;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the database to upgrade at start.
        /// </summary>
        /// <value>The database to upgrade at start.</value>
        public ILocalDatabaseMetadata DatabaseToUpgradeAtStart { get; private set; }

        /// <summary>
        /// This is null until GetStartOperation reaches an upgrade branch. It is true only when the
        /// instance holds Created databases and no Use or Active one.
        /// </summary>
        public bool? MultipleInactiveDatabasesToUpgradeAtStart { get; private set; }

        #endregion

        #endregion

        #region ISqlDatabaseManager Members

        /// <summary>
        /// Gets the type of database to use at startup.
        /// </summary>
        /// <returns></returns>
        public StartupOperation GetStartOperation()
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager.GetStartOperation()");

            // When the latest SQL Server instance is missing, this returns before any repair or
            // attach step runs.
            if (LocalSqlServersMetadata.LatestSqlServerInstanceNotInstalled())
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error("PB SqlDatabaseManager.GetStartupOperation(). LatestSqlServerNotInstalled version of PatientBase - Upgrade required.");
                return StartupOperation.CloudDatabase;
            }

            // put here the calls to make sure all databases can be used, no matter what state. Things like adding 
            // a login account for other users and fix the folders.
            // Make sure users can use the database later if they are not here now.
            // Also this will make sure the last database the user was using can be used again right now.

            // Harden all SQL Instance logins.
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager.GetStartOperation() - PatientBaseSqlServer.HardenAllSqlInstanceLogins");
            // The logins and folder permissions are fixed before anything is attached, so that the
            // attach and the later checks can use them.
            PatientBaseSqlServer.HardenAllSqlInstanceLogins(); 

            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager.GetStartOperation() - PatientBaseSqlServer.SetFolderUserPermission");
            PatientBaseSqlServer.SetFolderUserPermission(); //Set folder permissions

            // Check if any Database files need to be attached *** 
            AttachDatabaseFilesThatAreUnattached(); 

            // Refresh control variables so that it does not overlook now attached Databases
            LocalSqlServersMetadata.Instance.RefreshAllServers();
            // Files are attached first so that the new databases get entries. Stale entries are
            // removed after the additions. The lists are refreshed again so that the counts below
            // see the final state.
            UpdateXmlDatabaseListWithDbFoundOnInstance();
            RemoveXmlDatabaseListingWhenDbNotFoundOnInstance();
            LocalSqlServersMetadata.Instance.RefreshAllServers();

            // No entries at all means this is a first run, so a new database is created.
            if ((PatientBaseConfigServiceClient.Databases == null) || (!PatientBaseConfigServiceClient.Databases.Any()))
            {
                return StartupOperation.CreateDatabase;
            }

            // These queries are deferred, so every Count() and FirstOrDefault() below enumerates
            // DatabasesInLocation again.
            var createdEntries = PatientBaseConfigServiceClient.DatabasesInLocation.Where(db => db.Status == DbStatus.Create);
            var useEntries = PatientBaseConfigServiceClient.DatabasesInLocation.Where(db => db.Status == DbStatus.Use);
            var createEntries = PatientBaseConfigServiceClient.DatabasesInLocation.Where(db => db.Status == DbStatus.Active);
            var activeEntries = PatientBaseConfigServiceClient.DatabasesInLocation.Where(db => db.Status == DbStatus.Created);

            int createdCount = createdEntries.Count();
            int useCount = useEntries.Count();
            int createCount = createEntries.Count();
            int activeCount = activeEntries.Count();
            int entryCount = PatientBaseConfigServiceClient.DatabasesInLocation.Count();

            // The variable names do not match the statuses they count: createdCount counts Create,
            // useCount counts Use, createCount counts Active and activeCount counts Created. In
            // those terms, this throws when there is more than one Create, Use or Active entry, or
            // both one Create and one Use entry. It also throws when there is no Active entry, at
            // least one entry, not every entry is Created, and there is neither exactly one Create
            // nor exactly one Use entry. Example: three entries, two Created and one Use, passes;
            // three entries, two Created and one in some other status, throws.
            if (createdCount > 1 || useCount > 1 || createCount > 1 
                || (createCount == 0 && (entryCount != activeCount && entryCount > 0 && createdCount != 1 && useCount != 1)) // if create = 0, and entry != active and entry > 0 and create and use !=1
                || (createdCount == 1 && useCount == 1))  // if create and use ==1
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error("PB SqlDatabaseManager.GetStartOperation(). PatientBaseSettings.xml is not properly configured.  There is either currently no 'Active' or more than one 'Create', 'Active' or 'Use' status for databases in the default server location.");
                throw new Exception("PatientBaseSettings.xml is not properly configured.  There is either currently no 'Active' or more than one 'Create', 'Active' or 'Use' status for databases in the default server location.");
            }

            if (createdCount == 1)
            {
                return StartupOperation.CreateDatabase;
            }

            if (useCount == 1)
            {
                // With a count of exactly 1, FirstOrDefault cannot be null here.
                string databaseName = useEntries.FirstOrDefault().Name.ToString();
                PatientBaseConfigServiceClient.ActivateDatabase(databaseName);
                // The Use entry becomes Active, and the list is reloaded before the schema upgrade
                // so that the default server reflects the change.
                LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList(); // Must reload the database list after activation
                UpdateSchemaToLatestVersion(databaseName, PatientBaseConfigServiceClient.PatientBaseDataFilesFolder);
                return StartupOperation.LocalDatabase;
            }

            if (createCount == 1)
            {
                string databaseName = createEntries.FirstOrDefault().Name.ToString();

                // The authorization check runs only for an already Active database. An
                // unauthorized machine gets no schema upgrade.
                if (!IsActiveDatabaseAuthorized())
                {
                    return StartupOperation.Unauthorized;
                }

                UpdateSchemaToLatestVersion(databaseName, PatientBaseConfigServiceClient.PatientBaseDataFilesFolder);
                return StartupOperation.LocalDatabase;
            }

            // This point is reached only when there is no Create, no Use and no Active entry. If
            // every entry is Created, a single one is activated and used, and several of them
            // return ToManyActive.
            if (activeCount > 0 && entryCount == activeCount)
            {
                // With exactly one Created entry, it becomes the active database without asking
                // the user.
                if (activeCount == 1)
                {
                    string databaseName = activeEntries.FirstOrDefault().Name.ToString();
                    PatientBaseConfigServiceClient.ActivateDatabase(databaseName);
                    UpdateSchemaToLatestVersion(databaseName, PatientBaseConfigServiceClient.PatientBaseDataFilesFolder);

                    // This path refreshes all servers, whereas the Use path refreshes only the
                    // default server.
                    LocalSqlServersMetadata.Instance.RefreshAllServers(); // Must reload the database list after activation
                    return StartupOperation.LocalDatabase;
                }
                else
                {
                    return StartupOperation.ToManyActive;
                }
            }

            
            // check older instances:

            ILocalSqlServerMetadata instWithValidDatabaseForUpgrade = LocalSqlServersMetadata.Instance.NextInstanceWhichHasValidUpgradableDatabase;

            // If the earlier instance cannot be connected to, the user is offered an upgrade with
            // no database selected.
            if (!LocalSqlServersMetadata.Instance.FirstNextAvailableEarlierVersionSqlInstance.CanConnectToThisLocalSqlServer)
            {
                DatabaseToUpgradeAtStart = null;
                MultipleInactiveDatabasesToUpgradeAtStart = false;
                return StartupOperation.UpgradeRequired;
            }

            if (LocalSqlServersMetadata.Instance.NextInstanceWhichHasValidUpgradableDatabase != null)
            {
                // go find the first one that is in use or created and offer to upgrade it; if it fails to upgrade then offer any other valid, inactive one
                // need to make sure that we are not offering an instance that we deemed unavailable earlier in thc chain of command.
                var use = instWithValidDatabaseForUpgrade.LocalSqlServerDatabases.Values.FirstOrDefault(item => item.DatabaseStatus == DbStatus.Use);
                var active = instWithValidDatabaseForUpgrade.LocalSqlServerDatabases.Values.FirstOrDefault(item => item.DatabaseStatus == DbStatus.Active);
                // This counts Created databases, which are reported only as a multiple-choice
                // upgrade with no database selected.
                int inactiveCount = instWithValidDatabaseForUpgrade.LocalSqlServerDatabases.Values.Count(item => item.DatabaseStatus == DbStatus.Created);

                if (use != null)
                {
                    DatabaseToUpgradeAtStart = use;
                    MultipleInactiveDatabasesToUpgradeAtStart = false;
                    return StartupOperation.UpgradeRequired;
                }

                if (active != null)
                {
                    DatabaseToUpgradeAtStart = active;
                    MultipleInactiveDatabasesToUpgradeAtStart = false;
                    return StartupOperation.UpgradeRequired;
                }
                
                // converting a created into a create if nothing else available.
                if (inactiveCount > 0)
                {
                    DatabaseToUpgradeAtStart =  null;
                    MultipleInactiveDatabasesToUpgradeAtStart = true;
                    return StartupOperation.UpgradeRequired;
                }


            }
            // This is also reached when no older instance holds an upgradable database.
            return StartupOperation.CreateDatabase;
        }

        

        /// <summary>
        /// Removes all databases.
        /// </summary>
        public void RemoveAllDatabases()
        {
            //// remove entries in XML
            PatientBaseConfigServiceClient.RemoveAllDatabaseEntries();
        }

        /// <summary>
        /// Create a new database on the local server.
        /// </summary>
        /// <param name="adminUsername">The admin username.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="adminFirstName">First name of the admin.</param>
        /// <param name="adminLastName">Last name of the admin.</param>
        public void CreateDatabase(string adminUsername, string adminPassword, string adminFirstName, string adminLastName)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager.CreateDatabase()");
            IPatientBaseSqlServer sqlServer = null;
            string databaseName = string.Empty;

            try
            {
                // If a Create entry remains from an earlier failed attempt, its name is reused.
                // The catch can then drop that database and remove the entry.
                databaseName = GetDatabaseNameForCreation();
                sqlServer = new PatientBaseSqlServer();

                //// create the database and all tables and constraints and stored procedures
                sqlServer.CreateDatabase(databaseName);

                //// create admin user in database
                sqlServer.AddAdminUser(databaseName, adminUsername, adminPassword, adminFirstName, adminLastName);

                //// save the encryption key to the database so we can get it later without internal knowledge
                string encryptionKey = DataEncryptionService.GenerateEncryptionKey();
                // The key is stored in the new database only after the admin user exists. A
                // failure at any step triggers the rollback below.
                sqlServer.AddEncryption(databaseName, encryptionKey);

                //// Update config entry to set the active attribute
                PatientBaseConfigServiceClient.ActivateDatabase(databaseName);
                // This refresh makes the new Active entry visible to later lookups on
                // DefaultServer.
                LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList(); // Must reload the database list after activation
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.CreateDatabase(). Could not create the PatientBase server: {0}", ex.Message), ex);

                // Drop the physical database if it was already created
                try
                {
                    //// Remove entries in XML
                    PatientBaseConfigServiceClient.RemoveCreateStatusDatabaseEntry();
                    // The drop runs only if the server object was built. If the name lookup threw,
                    // databaseName is still empty and no database is dropped.
                    if (sqlServer != null)
                    {
                        sqlServer.DropDatabase(databaseName);
                    }
                }
                catch (Exception dropEx)
                {
                    BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.CreateDatabase(). Could not drop the server that was partially created: {0}", dropEx.Message), dropEx);
                }

                // The original exception is kept as the inner exception. Any drop failure above is
                // only logged.
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "An error occurred creating the {0} server. See the inner exception for details.", databaseName), ex);
            }
        }

        public void AddDatabase(string databaseName)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager.AddDatabaseEntry()");
            try
            {
                //// Add a config entry for the database
                PatientBaseConfigServiceClient.AddDatabaseEntry(databaseName);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(
                    string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.AddDatabaseEntry(): Error: {0}", ex.Message), ex);
                throw;
            }

        }

        public void UseDatabase(string name)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager.UseDatabase()");
            try
            {
                //// Update config entry to set the use attribute
                PatientBaseConfigServiceClient.MarkDatabaseForUse(name);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(
                    string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.UseDatabase(): Error: {0}", ex.Message), ex);
                throw;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:InitialProgress"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ProFit.OfficeSystem.PatientBase.Data.SyncProgressEventArgs"/> instance containing the event data.</param>
        protected virtual void OnInitialProgress(SyncProgressEventArgs e)
        {
            EventHandler<SyncProgressEventArgs> handler = InitialSyncProgress;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Gets the name of the database for creation.
        /// </summary>
        /// <returns></returns>
        private string GetDatabaseNameForCreation()
        {
            // if there is no created database, get the next available name
            ILocalDatabaseMetadata createdDb = LocalSqlServersMetadata.Instance.DefaultServer.LocalSqlServerDatabases.Values.Where(x => x.DatabaseStatus == DbStatus.Create).FirstOrDefault();
            
            if (createdDb == null)
            {
                return DataUtilities.GetAvailableDatabaseName(string.Empty);
            }

            // return the created database to get it removed if there was some error in the create.
            return createdDb.DatabaseName;
        }

        /// <summary>
        /// Starts connecting the active database to the cloud.
        /// </summary>
        /// <param name="machineId">The machine id.</param>
        /// <param name="companyId">The company id.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        /// <param name="userConflicts">State of the user conflict.</param>
        /// <param name="errorCallback">Reference to the error call back.</param>
        public void ConnectToCloud(Guid machineId, Guid companyId, string encryptionKey,
            List<IUserConflictData> userConflicts, Action<AggregateException> errorCallback)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager.ConnectToCloud()");

            ILocalDatabaseMetadata activeDatabase = LocalSqlServersMetadata.Instance.DefaultServer.LocalSqlServerDatabases.Values.Where(x => x.DatabaseStatus == DbStatus.Active)
                    .FirstOrDefault();

            // The clone name is based on the active database, for example "PB1" gives "PB1_Cloud"
            // as the requested name. A null result means there is no active database, which throws
            // below.
            string databaseName = activeDatabase == null ? null : DataUtilities.GetAvailableDatabaseName(string.Format(CultureInfo.InvariantCulture, "{0}_Cloud",
                activeDatabase.DatabaseName));

            if (databaseName != null)
            {
                // This is stored in a field because GetPreviewData, GetTempDbConnectionString and
                // the commit steps read it after the task has started.
                _cloudDatabaseCreateData = new CloudDatabaseCreateData
                {
                    DatabaseName = databaseName,
                    CompanyId = companyId,
                    MachineId = machineId,
                    EncryptionKey = encryptionKey,
                    UserConflicts = userConflicts
                };
                //// We are cloning the schema and data from this machine to a new remote SQL Server database.
                //// The fresh new cloud database should not matter what instance of SQL server or SqlExpress it is running on.
                
                Task.Factory.StartNew(() => CreateCloudDatabase(_cloudDatabaseCreateData))
                    .ContinueWith((cd) =>
                    {
                        AggregateException exception = cd.Exception;
                        if (errorCallback != null)
                        {
                            errorCallback(exception);
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                throw new Exception("Could not find active database.");
            }
        }

        public List<IUserConflictData> ResolveUserConflicts(Guid companyId)
        {
            // This is different from the comparison of users in MergeLocalAndCloudData() method.
            // This method is requesting conflicting user information from the server instead.
            // Here, we are looking for users registered to the DataProviders that have the same username
            // but different Id or guid so that we can resolve the conflict.

            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.ResolveUserConflicts()");

            // This stays null when the service reports no conflicts, so callers get null rather
            // than an empty list.
            List<IUserConflictData> userConflicts = null;
            try
            {
                List<ConflictUserData> syncUserConflictData = new PatientBaseSyncServiceClient().GetUserConflicts(companyId, GetActiveConnectionString(PatientBaseConfigServiceClient.SyncAccountUsername, PatientBaseConfigServiceClient.SyncAccountPassword));
                if (syncUserConflictData != null)
                {
                    foreach (ConflictUserData userData in syncUserConflictData)
                    {
                        if (userConflicts == null)
                        {
                            userConflicts = new List<IUserConflictData>();
                        }

                        // Role is cast numerically from the service value, so both enums must keep
                        // the same underlying numbers.
                        UserConflictData userConflict = new UserConflictData(companyId)
                        {
                            Id = userData.Id,
                            RemoteId = userData.RemoteId,
                            Username = userData.Username,
                            FirstName = userData.FirstName,
                            LastName = userData.LastName,
                            Active = userData.Active,
                            Role = (PatientBaseRole)userData.Role,
                            ConflictType = userData.ConflictType,
                            UserSource = userData.UserSource
                        };
                        userConflicts.Add(userConflict);
                    }
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.ResolveUserConflicts(): Error: {0}", ex.Message), ex);
                throw;
            }

            return userConflicts;
        }

        /// <summary>
        /// Gets a list of patients to preview.
        /// </summary>
        /// <param name="startingRow">The starting row.</param>
        /// <param name="rowCount">The number of rows to return.</param>
        /// <returns>Returns a list of patient search results.</returns>
        public ISearchResult GetPreviewData(int startingRow, int rowCount)
        {
            ISearchResult searchResults = null;
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.GetPreviewData()");

            // This returns null until ConnectToCloud has run, because the preview reads the clone,
            // not the active database.
            if (_cloudDatabaseCreateData == null)
            {
                return null;
            }

            try
            {
                SqlPatientBaseDataProvider dataProvider = new SqlPatientBaseDataProvider(
                    string.Format(CultureInfo.InvariantCulture,
                    PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName,
                    _cloudDatabaseCreateData.DatabaseName,
                    PatientBaseConfigServiceClient.SyncAccountUsername, SyncAccountPassword));

                searchResults = dataProvider.PerformPatientSearch(startingRow, rowCount, string.Empty);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.GetPreviewData(): Error: {0}", ex.Message), ex);
                throw;
            }

            return searchResults;
        }

        /// <summary>
        /// Gets the number of merge errors from the import engine.
        /// </summary>
        /// <value>The merge error count.</value>
        public int MergeErrorCount
        {
            get
            {
                if (_importEngine != null)
                {
                    return _importEngine.ImportErrors.ErrorCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// Cancels the SQL connection to the cloud.
        /// </summary>
        public void ConnectToCloudCancel()
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.ConnectToCloudCancel()");
            try
            {
                // The monitor is stopped before the clone is dropped. Stop waits for Start, so the
                // drop does not race the clone creation.
                if (_progressMonitor != null)
                {
                    _progressMonitor.Stop();
                }

                if (_initialCloudDatabase != null)
                {
                    //// drop the cloud database that was being prepared.
                    _initialCloudDatabase.DropDatabase(_initialCloudDatabase.DbName);
                }

                //// Remove entries in XML
                PatientBaseConfigServiceClient.RemoveCreateStatusDatabaseEntry();
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(
                    string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.ConnectToCloudCancel(): Error: {0}", ex.Message), ex);
                throw;
            }            
        }

        /// <summary>
        /// Routine to commit changes after a cloud connection.
        /// </summary>
        public void ConnectToCloudCommit()
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.ConnectToCloudCommit()");

            try
            {
                // This does nothing if ConnectToCloud never started a clone.
                if (_initialCloudDatabase != null)
                {
                    // The order matters: the clone is flagged, made active and listed before the
                    // invitation. That call relies on the active database having changed already.
                    _initialCloudDatabase.SetAsCloudEnabled(_initialCloudDatabase.DbName);
                    PatientBaseConfigServiceClient.ActivateDatabase(_initialCloudDatabase.DbName);
                    LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList(); // Must reload the database list after activation

                    AcceptCloudInvitation(_cloudDatabaseCreateData.CompanyId, _cloudDatabaseCreateData.MachineId);
                    // Sync settings are reset only after the invitation has been accepted.
                    new PatientBaseSyncServiceClient().ResetSyncSettings();
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(
                    string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.ConnectToCloudCommit(): Error: {0}", ex.Message), ex);
                throw;
            }
        }

        /// <summary>
        /// Pings the sync service to get validate the machine key.
        /// </summary>
        /// <param name="machineKey">The machine key.</param>
        /// <returns>
        /// Returns a key validation result.
        /// </returns>
        public KeyValidationResult ValidateMachineKey(string machineKey)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.ValidateMachineKey()");
            KeyValidationResult keyValidationResult = new KeyValidationResult();

            try
            {
                SqlPatientBaseDataProvider sqlDataProvider = new SqlPatientBaseDataProvider();
                // The version is compared as text. CheckDatabaseVersion uses an exact,
                // case-sensitive match, so "1.0" and "1.00" count as a mismatch.
                string databaseVersion = sqlDataProvider.GetDatabaseSetting("DatabaseVersion").ToString();

                PatientBaseSyncServiceClient syncService = new PatientBaseSyncServiceClient();

                /// Get the company id with a basic handshake
                KeyValidation handShakeKeyValidation = syncService.ValidateMachineKey(string.Empty, machineKey, databaseVersion);

                if (handShakeKeyValidation.Result == ValidationResult.Success)
                {
                    /// Using the company id we validate the machine key well as the database version. 
                    keyValidationResult.KeyValidation = syncService.ValidateMachineKey(handShakeKeyValidation.Data.CompanyId.ToString(), machineKey, databaseVersion);

                    // DatabaseVersionMismatch is set only when both validations succeed. Otherwise
                    // it keeps its default value.
                    if (keyValidationResult.KeyValidation.Result == ValidationResult.Success)
                    {
                        /// Compare the versions. If different we return "DatabaseVersionMismatch" flag.
                        /// We allow to proceed if User selects exit without connecting to cloud, in which case the database currently installed gets removed.
                        keyValidationResult.DatabaseVersionMismatch = !CheckDatabaseVersion(
                            keyValidationResult.KeyValidation.Data.DatabaseVersion,
                            databaseVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.ValidateMachineKey(): Error: {0}", ex.Message), ex);
                throw;
            }

            return keyValidationResult;
        }

        /// <summary>
        /// Gets the temp db connection string.
        /// </summary>
        /// <returns>The connection string of the cloud database created if it is a commitment to cloud, or the activeconnection string if sycnching is in progress. </returns>
        public string GetTempDbConnectionString()
        {
            // While a cloud clone is being prepared, the clone is used with the sync account.
            // Otherwise the active database is used with the regular account.
            if (_cloudDatabaseCreateData != null)
            {
                return
                    string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName,
                    _cloudDatabaseCreateData.DatabaseName,
                    PatientBaseConfigServiceClient.SyncAccountUsername, SyncAccountPassword);
            }

            return GetActiveConnectionString(PatientBaseConfigServiceClient.AccountUsername,
                PatientBaseConfigServiceClient.AccountPassword);
        }

        /// <summary>
        /// Gets the number of records to download.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <returns>The number of rows or -1 if the count could not be obtained.</returns>
        public int GetInitialDownloadRowCount(Guid companyId)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.GetInitialDownloadRowCount()");

            int rows = -1;

            try
            {
                PatientBaseSyncServiceClient syncService = new PatientBaseSyncServiceClient();
                rows = syncService.GetInitialDownloadRowCount(companyId);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.GetInitialDownloadRowCount(): Error: {0}", ex.Message), ex);
                throw;
            }

            return rows;
        }

        /// <summary>
        /// Creates the cloud database.
        /// </summary>
        /// <param name="createData">The create data.</param>
        private void CreateCloudDatabase(CloudDatabaseCreateData createData)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.CreateCloudDatabase()");

            try
            {
                ManualResetEvent resetEvent = new ManualResetEvent(false);

                //// Do the clone 
                _initialCloudDatabase = new PatientBaseSqlServer(createData.DatabaseName);
                _progressMonitor = new InitialSyncProgressMonitor(resetEvent, createData, _initialCloudDatabase, OnInitialProgress);
                _progressMonitor.Start(); // Clone and other preparation happens here.

                // This blocks the worker thread with no timeout. It returns only when GetProgress
                // sees the initial download complete or Stop sets the event. Completed tells the
                // two cases apart.
                resetEvent.WaitOne();

                //// Merge the data from the remote server and the local server.
                if (_progressMonitor.Completed)
                {
                    MergeLocalAndCloudData(createData.UserConflicts, createData.DatabaseName);
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.CreateCloudDatabase(): Error: {0}", ex.Message), ex);
                throw;
            }
        }

        /// <summary>
        /// Merges the data of the active database into the cloud database.
        /// </summary>
        /// <param name="userConflicts">The user conflicts.</param>
        /// <param name="databaseName">The database name</param>
        private void MergeLocalAndCloudData(List<IUserConflictData> userConflicts, string databaseName)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.MergeLocalAndCloudData()");

            string connectionString = string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, databaseName,
                    PatientBaseConfigServiceClient.SyncAccountUsername, SyncAccountPassword);

            PatientBaseSyncServiceClient syncService = new PatientBaseSyncServiceClient();
            // The merge is marked incomplete before the import. If RunImport throws, the step
            // stays incomplete, and the exception faults the ConnectToCloud task.
            syncService.AddSyncProgress(connectionString, SyncProgress.MergeData, false); // set the merge data progress as incomplete

            List<SyncProgressItem> progressItems = syncService.GetSyncProgress(connectionString);
            OnInitialProgress(new SyncProgressEventArgs { ProgressItems = progressItems });

            var dataProvider = new PbDataProvider();
            dataProvider.UserConflicts = userConflicts;
            // The import reads from the active database and writes into the clone named by
            // connectionString.
            dataProvider.ConnectionString = GetActiveConnectionString(PatientBaseConfigServiceClient.SyncAccountUsername, PatientBaseConfigServiceClient.SyncAccountPassword);

            // Both the provider and the engine forward progress, so ImportProgress subscribers
            // receive events from both sources.
            dataProvider.ImportProgress += (sender, args) => OnImportProgress(args);

            _importEngine = ImportEngine.Create(dataProvider, connectionString);
            _importEngine.ImportProgress += (sender, args) => OnImportProgress(args);
            _importEngine.RunImport(Guid.Empty);

            syncService.AddSyncProgress(connectionString, SyncProgress.MergeData, true); // set the merge data progress as complete
            progressItems = syncService.GetSyncProgress(connectionString);
            OnInitialProgress(new SyncProgressEventArgs { ProgressItems = progressItems });
        }

        /// <summary>
        /// Accepts the cloud invitation.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        /// <param name="machineId">The machine id.</param>
        private void AcceptCloudInvitation(Guid companyId, Guid machineId)
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.AcceptCloudInvitation()");

            try
            {
                string connectionString = string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, _cloudDatabaseCreateData.DatabaseName,
                    PatientBaseConfigServiceClient.SyncAccountUsername, SyncAccountPassword);
              
                //// Sync accounts have no priviledges to interact with the database directly, must do this AFTER the active database is changed
                PatientBaseSyncServiceClient syncService = new PatientBaseSyncServiceClient();
                syncService.AcceptCloudInvitation(connectionString, companyId, machineId);

            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB SqlDatabaseManager.AcceptCloudInvitation(): Error: {0}", ex.Message), ex);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the current user can authorized.
        /// </summary>
        /// <returns>Returns a boolean flag indicating if the user can authorized.</returns>
        private bool IsActiveDatabaseAuthorized()
        {
            SqlPatientBaseDataProvider dataProvider = new SqlPatientBaseDataProvider(GetActiveConnectionString(PatientBaseConfigServiceClient.AccountUsername,
                PatientBaseConfigServiceClient.AccountPassword));

            return dataProvider.IsMachineAuthorized();
        }

        private bool CanWeLogIntoLocalSQLServer()
        {
            SqlPatientBaseDataProvider dataProvider = new SqlPatientBaseDataProvider(GetConnectionStringToMasterDatabase(PatientBaseConfigServiceClient.AccountUsername,
                PatientBaseConfigServiceClient.AccountPassword));

            return dataProvider.IsDatabaseAvailable();

        }

        /// <summary>
        /// Gets the active connection string.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>Gets the connection string built from the config file settings and a friend account id and password.</returns>
        private string GetActiveConnectionString(string username, string password)
        {
            return string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, PatientBaseConfigServiceClient.ActiveDatabaseName, username, 
                PatientBaseSecurityServiceClient.DecryptFromBase64String(password, Convert.FromBase64String(ProFit.OfficeSystem.PatientBase.Data.Properties.Resources.EncryptionKey))) + ";Encrypt=False";
        }

        /// <summary>
        /// Gets the connection string to master database.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        private string GetConnectionStringToMasterDatabase(string username, string password)
        {
            return string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, "Master", username, 
                PatientBaseSecurityServiceClient.DecryptFromBase64String(password, Convert.FromBase64String(ProFit.OfficeSystem.PatientBase.Data.Properties.Resources.EncryptionKey))) + ";Encrypt=False";
        }
        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        private string GetConnectionString(string name, string username, string password)
        {
            return string.Format(CultureInfo.InvariantCulture,
                PatientBaseConfigServiceClient.BaseConnectionString, 
                PatientBaseConfigServiceClient.SqlServerInstanceName,
                name, 
                username, 
                PatientBaseSecurityServiceClient.DecryptFromBase64String(password, Convert.FromBase64String(ProFit.OfficeSystem.PatientBase.Data.Properties.Resources.EncryptionKey)));
        }

        /// <summary>
        /// Gets the sync account password.
        /// </summary>
        /// <value>The sync account password.</value>
        private string SyncAccountPassword
        {
            get
            {
                // The password is decrypted on every read, and nothing is cached.
                return PatientBaseSecurityServiceClient.DecryptFromBase64String(PatientBaseConfigServiceClient.SyncAccountPassword, Convert.FromBase64String(ProFit.OfficeSystem.PatientBase.Data.Properties.Resources.EncryptionKey));
            }
        }

        /// <summary>
        /// Checks the database version.
        /// </summary>
        /// <param name="serverDatabaseVersion">Version of the server database.</param>
        /// <param name="localDatabaseVersion">Version of the local database.</param>
        /// <returns>Boolean indicating if the versions are equal on both host.</returns>
        private bool CheckDatabaseVersion(string serverDatabaseVersion,
            string localDatabaseVersion)
        {
            //// A simple comparison is used for GA version.
            //// If the database version between server and local database are different,
            //// we return the flag "DatabaseVersionMismatch".

            if (serverDatabaseVersion.Equals(localDatabaseVersion))
            {
                return true;
            }

            return false;
        }

        public static void UpdateSchemaToLatestVersion(string databaseName, string dbLocation)
        {
            PatientBaseSqlServer server = new PatientBaseSqlServer(databaseName, dbLocation);
            server.UpdateSchemaToLatestVersion(databaseName);
        }

        /// <summary>
        /// Raises the <see cref="E:ImportProgress"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ProFit.OfficeSystem.PatientBase.Data.Import.ImportProgressEventArgs"/> instance containing the event data.</param>
        protected virtual void OnImportProgress(ImportProgressEventArgs e)
        {
            EventHandler<ImportProgressEventArgs> handler = ImportProgress;
            handler?.Invoke(this, e);

        }

        #endregion



        #region Database Attaching

        /// <summary>
        /// Attaches the database files found in the data folder of every reachable instance that are not attached yet
        /// and adds a config entry for each of them.
        /// </summary>
        private void AttachDatabaseFilesThatAreUnattached()
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.AttachDatabaseFilesThatAreUnattached(ref Dictionary<int, PatientBaseSqlServer.LocalSqlServerInstanceInformation> _localSqlInstanceInformation)");

            foreach (KeyValuePair<int, ILocalSqlServerMetadata> localInstance in LocalSqlServersMetadata.Instance.Servers)
            {
                string logString = localInstance.Value.LocalSqlServerDataFolderLocation;

                // Strips the config folder prefix. For example, with config folder "C:\Cfg" and
                // data folder "C:\Cfg\Data", the location becomes "Data".
                string locationOf = localInstance.Value.LocalSqlServerDataFolderLocation.Replace(PatientBaseConfigServiceClient.PatientBaseConfigFolder + "\\", "");

                if (localInstance.Value.CanConnectToThisLocalSqlServer)
                {
                    List<string> attachedList = DatabaseAttacher.AttachUnattachedDatabases(PatientBaseSqlServer.GetConnectionStringToMasterDatabase(PatientBaseConfigServiceClient.AdminAccountUsername,
                        PatientBaseConfigServiceClient.AdminAccountPassword, localInstance.Value.LocalSqlServerName), localInstance.Value.LocalSqlServerDataFolderLocation);
                    if (attachedList.Count > 0)
                    {
                        foreach (string dbName in attachedList)
                        {
                            //// Check to see if the config entry exists for the just attached database
                            if (!PatientBaseConfigServiceClient.Databases.Any(d => d.Name == dbName && d.DbLocation == (locationOf == "data" || locationOf == "Data" ? null : locationOf)))
                            {
                                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - Adding " + logString + " " + dbName + " to XML file.");
                                PatientBaseConfigServiceClient.AddEntryForExistingDatabase(dbName, locationOf);
                            }
                            else
                            {
                                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Info("PB SqlDatabaseManager - " + logString + " " + dbName + " already in XML file.");
                            }
                            // Only databases attached in this pass get the instance's
                            // compatibility level and, at level 150 or above, table compression.
                            PatientBaseSqlServer.SetDatabaseCompatibilityLevel(dbName, localInstance.Value); //Set new databases to the current Databases Compatibility Setting

                            // Turn on compression for DBs that we know can handle it.
                            if (localInstance.Value.LocalSqlServerDatabaseCompatabliltySetting >= 150)
                            {
                                PatientBaseSqlServer.CompressDatabaseTables(dbName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the XML database list with db found on instance.
        /// This function loops through the instances DB list: localSqlDatabaseFiles and compares that to the XML databases list.
        /// It adds a database entry to sort the databases based on which instance they are found in.
        /// </summary>
        private void UpdateXmlDatabaseListWithDbFoundOnInstance()
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.UpdateXmlDatabaseListWithDbFoundOnInstance()");

            foreach (KeyValuePair<int, ILocalSqlServerMetadata> localInstance in LocalSqlServersMetadata.Instance.Servers)
            {
                // Only the last folder name is kept, and only the exact text "Data" is treated as
                // the default location, which is stored as null.
                string dbLocation = localInstance.Value.LocalSqlServerDataFolderLocation.Split('\\').Last();
                if (dbLocation == "Data")
                {
                    dbLocation = null;
                }

                foreach (var database in localInstance.Value.LocalSqlServerDatabases)
                {
                    if (!PatientBaseConfigServiceClient.Databases.Any(d => d.Name == database.Value.DatabaseName && (
                        (d.DbLocation == null && dbLocation == null) || (d.DbLocation == dbLocation))))
                    {
                        PatientBaseConfigServiceClient.AddEntryForExistingDatabase(database.Value.DatabaseName, dbLocation);
                    }
                }
                localInstance.Value.RefreshDatabaseList();
            }
        }

        /// <summary>
        /// Removes the XML database listing when database not found on instance.
        /// This removes a database entry to sort the databases based on which instance they are found in.
        /// </summary>
        private void RemoveXmlDatabaseListingWhenDbNotFoundOnInstance()
        {
            BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB SqlDatabaseManager.RemoveXmlDatabaseListingWhenDbNotFoundOnInstance()");
            foreach (KeyValuePair<int, ILocalSqlServerMetadata> localInstance in LocalSqlServersMetadata.Instance.Servers)
            {
                // When we are dealing with the DATA folder for default instances then the database list will return null 
                // so we have to account for this by translating it. Otherwise, we will use the folder value.. For named instances
                string dbLocation = localInstance.Value.LocalSqlServerDataFolderLocation.Split('\\').Last();

                if (dbLocation == "Data")
                {
                    dbLocation = null;
                }

                // Entries are matched to the instance only by location, so each entry is checked
                // against the instance whose folder name matches.
                List<DatabaseSettingsInfo> dbList = PatientBaseConfigServiceClient.Databases.Where(d => d.DbLocation == dbLocation).ToList();

                bool valid = false;

                // Entries for instances that cannot be reached are left in place, so a server that
                // is down does not lose its listings.
                if (localInstance.Value.CanConnectToThisLocalSqlServer)
                {
                    foreach (var database in dbList)
                    {
                        // CUSTOM CALL TO NOT DELETE ANYTHING CREATED IN THE DATA FOLDER.
                        if ((database.DbLocation == LocalSqlServersMetadata.Instance.DefaultServer.LocalSqlServerDataFolderLocation.Split('\\').Last()) && (database.Status == DbStatus.Create))
                        {
                            valid = true;
                        }
                        else
                        {
                            valid = localInstance.Value.LocalSqlServerDatabases.Any(item => item.Value.DatabaseName == database.Name);
                        }

                        if (!valid)
                        {
                            PatientBaseConfigServiceClient.RemoveDatabaseEntry(database.Name, database.DbLocation);
                        }

                    }
                    localInstance.Value.RefreshDatabaseList();
                }
            }
        }

        #endregion

        /// <summary>
        /// Progress monitor and clone execution for initial cloud sync preparation.
        /// </summary>
        private class InitialSyncProgressMonitor
        {
            private bool _completed;
            private bool _cancelFlag;
            private readonly string _connectionString = string.Empty;
            private readonly CloudDatabaseCreateData _createData;
            private readonly IPatientBaseSqlServer _initialCloudDatabase;
            private readonly ProgressEvent _progressDelegate;
            private Timer _timer;
            private readonly ManualResetEvent _resetEvent;
            private readonly ManualResetEvent _startResetEvent;

            public InitialSyncProgressMonitor(ManualResetEvent resetEvent, CloudDatabaseCreateData createData, IPatientBaseSqlServer initialCloudDatabase, ProgressEvent progressDelegate)
            {
                _resetEvent = resetEvent;
                _createData = createData;
                _initialCloudDatabase = initialCloudDatabase;
                _progressDelegate = progressDelegate;
                // The connection string targets the clone database with the sync account. It is
                // built once, so a later change to the config is not picked up.
                _connectionString = string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, _createData.DatabaseName,
                        PatientBaseConfigServiceClient.SyncAccountUsername,
                        PatientBaseSecurityServiceClient.DecryptFromBase64String(PatientBaseConfigServiceClient.SyncAccountPassword,
                        Convert.FromBase64String(ProFit.OfficeSystem.PatientBase.Data.Properties.Resources.EncryptionKey)));
                // This event is unset until Start finishes, so Stop blocks if Start is never
                // called.
                _startResetEvent = new ManualResetEvent(false);
            }

            public bool Completed
            {
                get { return _completed; }
            }

            public void Start()
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB InitialSyncProgressMonitor.Start()");

                try
                {
                    // The cancel flag is checked before each stage, so a Stop during one stage
                    // prevents the later stages from starting.
                    if (!_cancelFlag)
                    {
                        //// Make it possible to start database called createData.DatabaseName after clone
                        PatientBaseConfigServiceClient.AddDatabaseEntry(_createData.DatabaseName);
                        _initialCloudDatabase.CreateDatabase(_createData.DatabaseName);
                        _initialCloudDatabase.PrepareForInitialSync(_createData.CompanyId, _createData.MachineId, _createData.EncryptionKey, _createData.DatabaseName);
                    }

                    PatientBaseSyncServiceClient syncService = new PatientBaseSyncServiceClient();
                    if (!_cancelFlag)
                    {
                        syncService.Provision(_connectionString, _createData.CompanyId, _createData.MachineId);
                    }

                    if (!_cancelFlag)
                    {
                        TimerCallback callback = GetProgress;
                        // Polls every 2000 ms, starting at once, on a thread-pool thread while
                        // DoInitialSync blocks this one.
                        _timer = new Timer(callback, null, 0, 2000);
                        syncService.DoInitialSync(_connectionString, _createData.CompanyId, _createData.MachineId);                
                    }
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB InitialSyncProgressMonitor.Start(): Error: {0}", ex.Message), ex);
                    throw;
                }
                finally
                {
                    _startResetEvent.Set();
                }
            }

            public void Stop()
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB InitialSyncProgressMonitor.Stop()");

                try
                {
                    _cancelFlag = true;
                    PatientBaseSyncServiceClient syncService = new PatientBaseSyncServiceClient();
                    syncService.CancelSync();
                    // Stop waits until Start has left its try block, because the finally in Start
                    // sets this event. _timer is therefore assigned, or known to be unused, before
                    // it is stopped. _cancelFlag is set first so Start skips its remaining steps.
                    _startResetEvent.WaitOne();
                    if (_timer != null)
                    {
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
  

                    _resetEvent.Set();
                }
                catch (Exception ex)
                {

                    BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(string.Format(CultureInfo.InvariantCulture, "PB InitialSyncProgressMonitor.Stop(): Error: {0}", ex.Message), ex);
                    throw;
                }
            }

            private void GetProgress(object obj)
            {
                BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Debug("PB InitialSyncProgressMonitor.GetProgress()");

                if (!_cancelFlag)
                {
                    try
                    {
                        PatientBaseSyncServiceClient syncService = new PatientBaseSyncServiceClient();

                        List<SyncProgressItem> progressItems = syncService.GetSyncProgress(_connectionString);

                        // A null result skips both the completion check and the progress report
                        // for this tick.
                        if (progressItems != null)
                        {
                            foreach (SyncProgressItem progress in progressItems)
                            {
                                if ((progress.Progress == SyncProgress.InitialDownload) && (progress.IsComplete))
                                {
                                    // The timer is stopped and _completed set before the event is
                                    // released, so CreateCloudDatabase reads Completed as true
                                    // once it wakes.
                                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                                    _completed = true;
                                    _resetEvent.Set();
                                }
                            }

                            ReportProgress(progressItems);
                        }
                    }
                    catch (Exception ex)
                    {
                        BasicLogManager.GetLogger(typeof(SqlDatabaseManager)).Error(
                            string.Format(CultureInfo.InvariantCulture, "PB InitialSyncProgressMonitor.GetProgress(): Error: {0}", ex.Message), ex);
                    }
                }
            }

            private void ReportProgress(List<SyncProgressItem> progressItems)
            {
                if (_progressDelegate != null)
                {
                    _progressDelegate.Invoke(new SyncProgressEventArgs { ProgressItems = progressItems });
                }
            }
        }

        #region Cloud Database Create Data Class

        /// <summary>
        /// Cloud Database Create Data Class
        /// </summary>
        private class CloudDatabaseCreateData
        {
            #region Properties
            public string DatabaseName { get; set; }

            public Guid CompanyId { get; set; }

            public Guid MachineId { get; set; }

            public string EncryptionKey { get; set; }

            public List<IUserConflictData> UserConflicts { get; set; }

            #endregion
        }
        #endregion

        #region "Delegates"
        /// <summary>
        /// This has the same signature as OnInitialProgress, so the monitor can report through the
        /// outer class's event.
        /// </summary>
        private delegate void ProgressEvent(SyncProgressEventArgs e);
        #endregion
    }
}
