using System.Collections.Generic;

namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// A query with its bound values. ExecuteQuery fills one T per row, matching columns to properties by name.
    /// </summary>
    public interface ISQLiteCommand
    {
        List<T> ExecuteQuery<T>() where T : new();

        T ExecuteScalar<T>();

        int ExecuteNonQuery();
    }
}
