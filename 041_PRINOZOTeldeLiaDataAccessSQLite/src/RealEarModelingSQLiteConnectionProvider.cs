/*
 * Supplies SQLite connections to one fixed database file under the common data directory, and
 * registers itself as the repository component for IRealEarModelingSQLiteConnectionProvider. The
 * file path is built once and cached. The inner connection provider is created by the factory on
 * the first GetConnection call, after a check that the file exists, and is reused afterwards.
 */
namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    #region References

    using System;
    using Common.DataAccess;
    using Common.ComponentFramework;
    using Common.Serialization;
    using ConnectionProvider;
    using Common.ComponentFramework.Data;

    #endregion

    /// <summary>
    /// The sq lite connection provider.
    /// </summary>
    public class RealEarModelingSQLiteConnectionProvider : RepositoryProvider, PRINOZO.TeldeLia.DataAccess.SQLite.IRealEarModelingSQLiteConnectionProvider, ISQLiteConnectionProvider
    {
        #region Fields

        /// <summary>
        /// Not assigned in the constructor, so it must be non-null before Path is first read, or
        /// Path throws NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;
        private readonly IDirectoryService _directoryServices;
        private readonly Func<string, ISQLiteConnectionProvider> _connectionProviderFactory;

        /// <summary>
        /// Stays null until a ConnectionProvider read succeeds, so a failed file check is repeated
        /// on the next call.
        /// </summary>
        private ISQLiteConnectionProvider _connectionProvider;
        private string _path;

        #endregion

        #region Constructor

        /// <summary>
        /// The real ear modeling sq lite connection provider constructor
        /// </summary>
        /// <param name="directoryService">
        /// The directory service
        /// </param>
        /// <param name="connectionProviderFactory">
        /// Factory for creation of connection providers.  By default it will
        /// create a SQLiteConnectionProvider that is encrypted.
        /// </param>
        public RealEarModelingSQLiteConnectionProvider(IDirectoryService directoryService = null, Func<string, ISQLiteConnectionProvider> connectionProviderFactory = null)
        {
            _directoryServices = directoryService ?? DirectoryService.Common;
            _connectionProviderFactory = connectionProviderFactory ?? (path => new SQLiteConnectionProvider(path, encryptDatabase: true));
        }

        #endregion

        private ISQLiteConnectionProvider ConnectionProvider
        {
            get
            {
                if (_connectionProvider == null)
                {
                    if (!_directoryServices.FileExists(Path))
                    {
                        throw new System.IO.FileNotFoundException(FormattableString.Invariant($"Could not find Melverex Real Ear Modeling db file at location: {Path}"));
                    }
                    _connectionProvider = _connectionProviderFactory(Path);
                }
                return _connectionProvider;
            }
        }

        /// <summary>
        /// Built once from the common data directory, a fixed folder and a fixed file name, then
        /// cached in _path, so later changes to the common data path are not picked up.
        /// </summary>
        public string Path => _path ?? (_path = _directoryServices.CombinePath(_commonDataPath.GetCommonDataPath(), @"ZenrovioProductData", @"RealEarModelingMelverexExport.db"));

        /// <summary>
        /// The get connection.
        /// </summary>
        /// <returns>
        /// The real ear modeling sq lite connection.
        /// </returns>
        public ISQLiteConnection GetConnection()
        {
            // The first call may throw FileNotFoundException if the database file is missing.
            return ConnectionProvider.GetConnection();
        }

        /// <inheritdoc />
        public override bool IsComponentSupportedFor(RepositoryBindingContext context)
        {
            return true;
        }

        /// <inheritdoc />
        public override Type ComponentType
        {
            get { return typeof(IRealEarModelingSQLiteConnectionProvider); }
        }

        /// <inheritdoc />
        public override object CreateComponent(RepositoryBindingContext context)
        {
            // Returns the provider itself, so every binding context shares one instance and one
            // cached inner provider, since IsComponentSupportedFor accepts all contexts.
            return this;
        }
    }
}
