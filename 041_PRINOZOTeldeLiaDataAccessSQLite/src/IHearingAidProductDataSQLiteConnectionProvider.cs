using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The per-segment hearing aid product databases under the common data path.
    /// </summary>
    public interface IHearingAidProductDataSQLiteConnectionProvider : IMelverexSegmentSQLiteConnectionProvider
    {
        string Path { get; }

        ISQLiteConnection GetConnection(string programForSegment);
    }
}
