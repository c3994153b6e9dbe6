/*
 * Locates one Melverex export file under the common data path and hands out connections to it.
 * Path is built once and then cached. The first GetConnection checks that the file exists, and
 * only then asks the factory for a connection provider, which is kept for later calls. As a
 * repository provider, it offers itself as its component in every binding context.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Opens one Melverex export database under the common data path the way
	/// <see cref="MelverexMasterSQLiteConnectionProvider"/> opens the master one, creating the connection
	/// provider only on first use. Each export database has its subclass.
	/// </summary>
	public abstract class MelverexExportSQLiteConnectionProvider : RepositoryProvider
	{
		/// <summary>
		/// This is filled by the component framework rather than the constructor, so Path must not
		/// be read before injection.
		/// </summary>
		[NeedsDependency]
		private readonly ICommonDataPath _commonDataPath;

		private readonly IDirectoryService _directoryServices;

		private readonly Func<string, ISQLiteConnectionProvider> _connectionProviderFactory;

		private readonly string _fileName;

		private readonly string _databaseName;

		private ISQLiteConnectionProvider _connectionProvider;

		private string _path;

		protected MelverexExportSQLiteConnectionProvider(string fileName, string databaseName,
				IDirectoryService directoryService, Func<string, ISQLiteConnectionProvider> connectionProviderFactory)
		{
			_fileName = fileName;
			_databaseName = databaseName;
			_directoryServices = directoryService ?? DirectoryService.Common;
			// Without a factory, each connection provider opens the path with its encrypt flag
			// set.
			_connectionProviderFactory = connectionProviderFactory ?? (path => new SQLiteConnectionProvider(path, true));
		}

		private ISQLiteConnectionProvider ConnectionProvider
		{
			get
			{
				if (_connectionProvider == null)
				{
					// This check runs again on each call until it succeeds, because nothing is
					// cached while the file is missing.
					if (!_directoryServices.FileExists(Path))
					{
						throw new System.IO.FileNotFoundException(FormattableString.Invariant($"Could not find Melverex {_databaseName} db file at location: {Path}"));
					}

					_connectionProvider = _connectionProviderFactory(this.Path);
				}

				return _connectionProvider;
			}
		}

		public string Path
		{
			get
			{
				return _path ??
					(_path =
						this._directoryServices.CombinePath(
							this._commonDataPath.GetCommonDataPath(),
							"ZenrovioProductData",
							_fileName));
			}
		}

		/// <summary>
		/// Opens a new database connection.
		/// </summary>
		/// <returns>Sqlite connection.</returns>
		public ISQLiteConnection GetConnection()
		{
			return this.ConnectionProvider.GetConnection();
		}

		public override bool IsComponentSupportedFor(RepositoryBindingContext context)
		{
			return true;
		}

		public override object CreateComponent(RepositoryBindingContext context)
		{
			return this;
		}
	}
}
