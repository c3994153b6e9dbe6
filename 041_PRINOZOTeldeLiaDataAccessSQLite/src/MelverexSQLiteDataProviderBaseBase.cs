using System;
using System.Collections.Generic;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// Base of the providers that read the Melverex exports: each query opens its own connection
    /// through the given delegate and closes it when the query is done.
    /// </summary>
    public abstract class MelverexSQLiteDataProviderBaseBase
    {
        protected T Execute<T>(Func<ISQLiteConnection> getConnection, string query, Func<ISQLiteCommand, T> execute, params object[] args)
        {
            using (var connection = getConnection())
            {
                return execute(connection.CreateCommand(query, args));
            }
        }

        protected ICollection<T> ExecuteQuery<T>(Func<ISQLiteConnection> getConnection, string query, params object[] args) where T : new()
        {
            return Execute<ICollection<T>>(getConnection, query, command => command.ExecuteQuery<T>(), args);
        }

        protected T ExecuteScalar<T>(Func<ISQLiteConnection> getConnection, string query, params object[] args)
        {
            return Execute(getConnection, query, command => command.ExecuteScalar<T>(), args);
        }
    }
}
