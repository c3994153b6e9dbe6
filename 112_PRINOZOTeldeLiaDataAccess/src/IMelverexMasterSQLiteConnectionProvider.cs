using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The master Melverex export database, which lists every hearing aid configuration.
    /// </summary>
    public interface IMelverexMasterSQLiteConnectionProvider : ISQLiteConnectionProvider
    {
    }
}
