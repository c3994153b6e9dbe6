using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// Opens the Melverex export of a segment: the one that holds a hearing aid configuration, or
    /// the one of a release program by name.
    /// </summary>
    public interface IMelverexSegmentSQLiteConnectionProvider
    {
        ISQLiteConnection GetConnection(int hearingAidConfigurationId);

        ISQLiteConnection GetConnection(string programForSegment);
    }
}
