/*
 * Gives derived data providers query helpers bound to one database. Each helper passes the
 * connection provider's GetConnection, the query and its arguments to the matching base class
 * overload.
 */
namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	using System.Collections.Generic;

	/// <summary>
	/// Base used for any database specific class that uses the Melverex ParameterValuesMelverexExport.db
	/// </summary>
	public abstract class MelverexParameterValuesSQLiteDataProviderBase : MelverexSQLiteDataProviderBaseBase
	{
		/// <summary>
		/// Derived classes supply this provider, which decides which database every query from
		/// these helpers reaches.
		/// </summary>
		protected abstract IMelverexParameterValuesSQLiteConnectionProvider ParameterValuesConnectionProvider { get; }

		protected ICollection<T> ExecuteQuery<T>(string query, params object[] args) where T : new()
		{
			return ExecuteQuery<T>(ParameterValuesConnectionProvider.GetConnection, query, args);
		}

		protected T ExecuteScalar<T>(string query, params object[] args)
		{
			return ExecuteScalar<T>(ParameterValuesConnectionProvider.GetConnection, query, args);
		}
	}
}
