namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	using System.Collections.Generic;

	/// <summary>
	/// Base used for any database specific class that uses the Melverex MasterMelverexExport.db
	/// </summary>
	public abstract class MelverexMasterSQLiteDataProviderBase : MelverexSQLiteDataProviderBaseBase
	{
		/// <summary>
		/// Derived classes supply the provider; every query below asks it for a connection.
		/// </summary>
		protected abstract IMelverexMasterSQLiteConnectionProvider MasterConnectionProvider { get; }

		/// <summary>
		/// Returns a collection of objects based on a query.
		/// Each member name of the object must explicitly match a column name in the query.
		/// </summary>
		/// <typeparam name="T">Type of objects to return in the collection.</typeparam>
		/// <param name="query">Query.</param>
		/// <param name="args">Arguments used to replace with "?" parameters in SQL statements.</param>
		/// <returns>Collection of objects returned by the query.</returns>
		protected ICollection<T> ExecuteQuery<T>(string query, params object[] args) where T : new()
		{
			// GetConnection is passed as a delegate, so a new connection is opened for each query
			// rather than held by this class.
			return this.Execute<ICollection<T>>(
				this.MasterConnectionProvider.GetConnection,
				query,
				command => command.ExecuteQuery<T>(),
				args);
		}

		/// <summary>
		/// Returns a value from the first column of the first row of a query.
		/// </summary>
		/// <typeparam name="T">Type of object to return.</typeparam>
		/// <param name="query">Query.</param>
		/// <param name="args">Arguments used to replace with "?" parameters in SQL statements.</param>
		/// <returns>Value of type T.</returns>
		protected T ExecuteScalar<T>(string query, params object[] args)
		{
			// Uses the same per-query connection as ExecuteQuery; which value comes back when
			// there are no rows depends on the command, not on this method.
			return this.Execute(
				this.MasterConnectionProvider.GetConnection,
				query,
				command => command.ExecuteScalar<T>(),
				args);
		}
	}
}
