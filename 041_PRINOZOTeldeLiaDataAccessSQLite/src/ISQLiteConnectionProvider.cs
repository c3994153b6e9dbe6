namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// Opens connections to one SQLite database; the caller disposes each connection.
    /// </summary>
    public interface ISQLiteConnectionProvider
    {
        ISQLiteConnection GetConnection();
    }
}
