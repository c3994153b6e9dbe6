using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// Opens the Melverex export of the segment that holds a hearing aid configuration.
    /// </summary>
    public interface IMelverexSegmentSQLiteConnectionProvider
    {
        ISQLiteConnection GetConnection(int hearingAidConfigurationId);
    }
}
