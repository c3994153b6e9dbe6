using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// Base of the data providers that read one database: every call opens a connection from
    /// ConnectionProvider, runs one statement with its "?" values bound in order, and closes it.
    /// </summary>
    public abstract class SQLiteDataProviderBase
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        protected abstract ISQLiteConnectionProvider ConnectionProvider { get; }

        protected ICategorizedLogger Logger => _logger;

        protected ICollection<T> ExecuteQuery<T>(string query, params object[] args) where T : new()
        {
            using (var connection = ConnectionProvider.GetConnection())
            {
                return connection.CreateCommand(query, args).ExecuteQuery<T>();
            }
        }

        protected T ExecuteScalar<T>(string query, params object[] args)
        {
            using (var connection = ConnectionProvider.GetConnection())
            {
                return connection.CreateCommand(query, args).ExecuteScalar<T>();
            }
        }

        protected int ExecuteNonQuery(string query, params object[] args)
        {
            using (var connection = ConnectionProvider.GetConnection())
            {
                return connection.CreateCommand(query, args).ExecuteNonQuery();
            }
        }
    }
}
