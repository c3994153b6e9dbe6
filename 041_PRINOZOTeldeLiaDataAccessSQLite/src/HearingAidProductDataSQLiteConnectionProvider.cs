/*
 * Opens SQLite connections to per-program export database files in a folder under the common data
 * path, and offers itself to the repository framework as the provider. GetConnection(int) asks the
 * segment provider which program a hearing-aid configuration uses. GetConnection(string) then
 * turns that program into a file name under Path and opens a new connection on each call.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    public class HearingAidProductDataSQLiteConnectionProvider : RepositoryProvider, IHearingAidProductDataSQLiteConnectionProvider, IMelverexSegmentSQLiteConnectionProvider
    {
        #region - Variables -

        /// <summary>
        /// Neither dependency is assigned in this class's code, so both must be set before Path or
        /// GetConnection(int) is used, or those calls throw NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;

        [NeedsDependency]
        private readonly IMelverexSegmentProvider _melverexSegmentProvider;

        private readonly IDirectoryService _directoryService;

        #endregion

        public string Path
        {
            // The folder is combined on first read and cached, so later changes to the common data
            // path are not picked up.
            get { return _path ?? (_path = _directoryService.CombinePath(_commonDataPath.GetCommonDataPath(), "ZenrovioProductData")); }
        }

        private string _path;

        public HearingAidProductDataSQLiteConnectionProvider(IDirectoryService directoryServiceOverride = null)
        {
            // Without an override, the shared DirectoryService.Common instance builds all paths.
            _directoryService = directoryServiceOverride ?? DirectoryService.Common;
        }

        public ISQLiteConnection GetConnection(int hearingAidConfigurationId)
        {
            var programForSegment = _melverexSegmentProvider.GetProgram(hearingAidConfigurationId);
            return GetConnection(programForSegment);
        }

        public ISQLiteConnection GetConnection(string programForSegment)
        {
            // Invariant formatting keeps the file name culture-independent, e.g. program "X1"
            // gives "X1MelverexExport.db".
            var fileName = FormattableString.Invariant($"{programForSegment}MelverexExport.db");

            // Each call returns a separate connection; nothing here keeps or reuses it.
            return new SQLiteConnection(_directoryService.CombinePath(Path, fileName), true, true);
        }

        public override bool IsComponentSupportedFor(RepositoryBindingContext context)
        {
            return true;
        }

        public override Type ComponentType
        {
            get { return typeof(IHearingAidProductDataSQLiteConnectionProvider); }
        }

        public override object CreateComponent(RepositoryBindingContext context)
        {
            // Every binding gets this same object, and IsComponentSupportedFor accepts any
            // context, so all bindings share this one instance.
            return this;
        }
    }
}
