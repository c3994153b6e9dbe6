using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The real-ear modeling export database.
    /// </summary>
    public interface IRealEarModelingSQLiteConnectionProvider : ISQLiteConnectionProvider
    {
    }
}
