using System.Collections.Generic;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// Base used for the providers that read the per-segment Melverex exports; the hearing aid
    /// configuration id, or the release program, selects the segment database a query runs on.
    /// </summary>
    public abstract class MelverexSegmentSQLiteDataProviderBase : MelverexSQLiteDataProviderBaseBase
    {
        protected abstract IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider { get; }

        protected ICollection<T> ExecuteQuery<T>(int hearingAidConfigurationId, string query, params object[] args) where T : new()
        {
            return ExecuteQuery<T>(() => SegmentConnectionProvider.GetConnection(hearingAidConfigurationId), query, args);
        }

        protected T ExecuteScalar<T>(int hearingAidConfigurationId, string query, params object[] args)
        {
            return ExecuteScalar<T>(() => SegmentConnectionProvider.GetConnection(hearingAidConfigurationId), query, args);
        }

        protected ICollection<T> ExecuteQuery<T>(string programForSegment, string query, params object[] args) where T : new()
        {
            return ExecuteQuery<T>(() => SegmentConnectionProvider.GetConnection(programForSegment), query, args);
        }
    }
}
