using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Opens ParameterValuesMelverexExport.db under the common data path, creating the connection
	/// provider only on first use.
	/// </summary>
	public class MelverexParameterValuesSQLiteConnectionProvider : RepositoryProvider, IMelverexParameterValuesSQLiteConnectionProvider
	{
		/// <summary>
		/// This is injected after construction, so Path must not be read in the constructor.
		/// </summary>
		[NeedsDependency]
		private readonly ICommonDataPath _commonDataPath;

		private readonly IDirectoryService _directoryServices;

		private readonly Func<string, ISQLiteConnectionProvider> _connectionProviderFactory;

		private ISQLiteConnectionProvider _connectionProvider;

		private string _path;

		public MelverexParameterValuesSQLiteConnectionProvider(IDirectoryService directoryService = null,
				Func<string, ISQLiteConnectionProvider> connectionProviderFactory = null)
		{
			_directoryServices = directoryService ?? DirectoryService.Common;
			_connectionProviderFactory = connectionProviderFactory ?? (path => new SQLiteConnectionProvider(path, true));
		}

		private ISQLiteConnectionProvider ConnectionProvider
		{
			get
			{
				if (_connectionProvider == null)
				{
					// The file is checked only until a provider has been created; after that the
					// cached provider is returned without checking.
					if (!_directoryServices.FileExists(Path))
					{
						throw new System.IO.FileNotFoundException(FormattableString.Invariant($"Could not find Melverex Parameter Values db file at location: {Path}"));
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
				// The path is computed once and cached, so later changes to the common data path
				// are not picked up.
				return _path ??
					(_path =
						this._directoryServices.CombinePath(
							this._commonDataPath.GetCommonDataPath(),
							"ZenrovioProductData",
							"ParameterValuesMelverexExport.db"));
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

		public override Type ComponentType => typeof(IMelverexParameterValuesSQLiteConnectionProvider);

		/// <summary>
		/// Returns this instance, so every binding shares one connection provider.
		/// </summary>
		public override object CreateComponent(RepositoryBindingContext context)
		{
			return this;
		}
	}
}
