namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// Opens connections to one SQLite database file (Path); the caller disposes each connection.
    /// </summary>
    public interface ISQLiteConnectionProvider
    {
        string Path { get; }

        ISQLiteConnection GetConnection();
    }
}
