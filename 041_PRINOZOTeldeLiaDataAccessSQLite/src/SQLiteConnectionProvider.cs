namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// Opens a new connection to the database file at Path on every call.
    /// </summary>
    public class SQLiteConnectionProvider : ISQLiteConnectionProvider
    {
        private readonly bool _encryptDatabase;

        public SQLiteConnectionProvider(string path, bool encryptDatabase)
        {
            Path = path;
            _encryptDatabase = encryptDatabase;
        }

        public string Path { get; }

        public ISQLiteConnection GetConnection()
        {
            return new SQLiteConnection(Path, true, _encryptDatabase);
        }
    }
}
