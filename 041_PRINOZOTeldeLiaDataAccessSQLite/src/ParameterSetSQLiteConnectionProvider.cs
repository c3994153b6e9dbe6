/*
 * Provides connections to the parameter-set SQLite database at a path under the common data
 * directory, and registers itself as a repository component. The path is combined once on first
 * access, from the common data path, "PSM" and DatabaseDefaultName, and reused afterwards.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    public class ParameterSetSQLiteConnectionProvider : RepositoryProvider, IParameterSetSQLiteConnectionProvider
    {
        /// <summary>
        /// A mutable static field. It is read only when Path is first computed, so a change after
        /// that does not affect an instance that already has its path.
        /// </summary>
        public static string DatabaseDefaultName = "PsmExport.db";

        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;
        private readonly IDirectoryService _directoryService;
        private string _path;
        public string Path => _path ?? (_path = _directoryService.CombinePath(_commonDataPath.GetCommonDataPath(), "PSM", DatabaseDefaultName));

        /// <summary>
        /// The directory service only combines the path parts. When no override is passed,
        /// DirectoryService.Common is used.
        /// </summary>
        public ParameterSetSQLiteConnectionProvider(IDirectoryService directoryServiceOverride = null)
        {
            _directoryService =  directoryServiceOverride ?? DirectoryService.Common;
        }

        public ISQLiteConnection GetConnection()
        {
            // A new connection is created on each call, so the caller owns it and is responsible
            // for disposing it.
            return new SQLiteConnection(Path, true, true);
        }

        /// <summary>
        /// Accepts every binding context, so this provider is chosen regardless of context.
        /// </summary>
        public override bool IsComponentSupportedFor(RepositoryBindingContext context)
        {
            return true;
        }

        /// <summary>
        /// Returns the same instance, so all consumers share one lazily computed Path.
        /// </summary>
        public override object CreateComponent(RepositoryBindingContext context)
        {
            return this;
        }

        public override Type ComponentType => typeof(ParameterSetSQLiteConnectionProvider);
    }
}
