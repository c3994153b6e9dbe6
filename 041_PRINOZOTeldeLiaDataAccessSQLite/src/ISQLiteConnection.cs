using System;
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// An open connection to one SQLite database. Queries take their values through "?" placeholders.
    /// </summary>
    public interface ISQLiteConnection : IDisposable
    {
        ISQLiteCommand CreateCommand(string query, params object[] args);

        ICollection<T> ExecuteQuery<T>(string query, params object[] args) where T : new();
    }
}
