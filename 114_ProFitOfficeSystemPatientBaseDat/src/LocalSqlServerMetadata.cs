namespace ProFit.OfficeSystem.PatientBase.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using ProFit.OfficeSystem.PatientBase.Data.Common;

    /// <summary>
    /// Represents the metadata of a single local SQL Server instance.
    /// </summary>
    public class LocalSqlServerMetadata : ILocalSqlServerMetadata
    {
        public int Key { get; set; }

        public string LocalSqlServerName { get; set; }

        public string LocalSqlServerDataFolderLocation { get; set; }

        public int LocalSqlServerDatabaseCompatabliltySetting { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not we can successfully connect to this local SQL Server
        /// instance.
        /// </summary>
        public bool CanConnectToThisLocalSqlServer
        { get; set; }

        /// <summary>
        /// Gets the connection attempt error code.
        /// </summary>
        public int? ConnectionAttemptErrorCode
        { get; set; }

        /// <summary>
        /// Gets the connection attempt error count.
        /// </summary>
        public int? ConnectionAttemptErrorCount
        { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not this SQL Server instance is a default instance.
        /// </summary>
        public bool? IsDefaultSqlServerInstance
        { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not this SQL Server instance is a pre-upgraded default instance.
        /// </summary>
        public bool? IsPreUpgradedDefaultSqlServerInstance
        { get; set; }

        /// <summary>
        /// Gets the PatientBase local databases on this SQL Server instance.
        /// DB Name is mapped to a PatientBase local database metadata instance.
        /// </summary>
        public IReadOnlyDictionary<string, ILocalDatabaseMetadata> LocalSqlServerDatabases
        {
            // Set by RefreshDatabaseList; null until then.
            get;
            set;
        }

        /// <summary>
        /// Refreshes the data of the databases that are on the parent LocalSqlServer instance.
        /// </summary>
        public void RefreshDatabaseList()
        {
            // Replaces the whole map with a fresh read from the server, so callers holding the old
            // map keep stale data.
            this.LocalSqlServerDatabases = LocalSqlServersMetadata.GetDatabasesOnSqlInstance(this);
        }

        /// <summary>
        /// Goes through the databases on this local SQL Server instance and returns the inner database metadata
        /// instance corresponding to the active PatientBase database.
        /// 
        /// Can return null if the database list has not yet been populated (e.g. by prior call to RefreshDatabasesList) OR
        /// if there is no 'active' database in this instance.
        /// </summary>
        /// <returns>Database metadata instance. Can be null.</returns>
        public ILocalDatabaseMetadata GetActiveDatabase()
        {
            // Returns the first database marked Active in dictionary order; null if the map is
            // unset or none is active.
            return this.LocalSqlServerDatabases?.Values.Where(x =>
            {
                return x.DatabaseStatus == Zenrovio.PatientBase.Sync.Service.Interface.DbStatus.Active;
            }).FirstOrDefault();
        }
    }
}
