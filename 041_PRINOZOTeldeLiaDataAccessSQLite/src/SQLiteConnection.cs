using System.Collections.Generic;
using SqliteNet = SQLite;

namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// A connection opened through sqlite-net to an existing database file. The product exports are
    /// flagged as encrypted, but the key they are encrypted with is not part of this source, so every
    /// file is opened as plain SQLite.
    /// </summary>
    public class SQLiteConnection : ISQLiteConnection
    {
        private readonly SqliteNet.SQLiteConnection _connection;

        public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks, bool encryptDatabase)
        {
            _connection = new SqliteNet.SQLiteConnection(databasePath, SqliteNet.SQLiteOpenFlags.ReadWrite, storeDateTimeAsTicks);
        }

        public ISQLiteCommand CreateCommand(string query, params object[] args)
        {
            return new SQLiteCommand(_connection.CreateCommand(query, args ?? new object[0]));
        }

        public ICollection<T> ExecuteQuery<T>(string query, params object[] args) where T : new()
        {
            return CreateCommand(query, args).ExecuteQuery<T>();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        private sealed class SQLiteCommand : ISQLiteCommand
        {
            private readonly SqliteNet.SQLiteCommand _command;

            public SQLiteCommand(SqliteNet.SQLiteCommand command)
            {
                _command = command;
            }

            public List<T> ExecuteQuery<T>() where T : new() => _command.ExecuteQuery<T>();

            public T ExecuteScalar<T>() => _command.ExecuteScalar<T>();

            public int ExecuteNonQuery() => _command.ExecuteNonQuery();
        }
    }
}
