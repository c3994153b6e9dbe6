using System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Opens ParameterValuesMelverexExport.db under the common data path, creating the connection
	/// provider only on first use.
	/// </summary>
	public class MelverexParameterValuesSQLiteConnectionProvider : MelverexExportSQLiteConnectionProvider, IMelverexParameterValuesSQLiteConnectionProvider
	{
		public MelverexParameterValuesSQLiteConnectionProvider(IDirectoryService directoryService = null,
				Func<string, ISQLiteConnectionProvider> connectionProviderFactory = null)
			: base("ParameterValuesMelverexExport.db", "Parameter Values", directoryService, connectionProviderFactory)
		{
		}

		public override Type ComponentType => typeof(IMelverexParameterValuesSQLiteConnectionProvider);
	}
}
