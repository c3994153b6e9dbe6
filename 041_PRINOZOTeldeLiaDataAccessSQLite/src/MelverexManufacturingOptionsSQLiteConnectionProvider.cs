using System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Opens ManufacturingOptionsMelverexExport.db under the common data path, creating the connection
	/// provider only on first use.
	/// </summary>
	public class MelverexManufacturingOptionsSQLiteConnectionProvider : MelverexExportSQLiteConnectionProvider, IMelverexManufacturingOptionsSQLiteConnectionProvider
	{
		public MelverexManufacturingOptionsSQLiteConnectionProvider(IDirectoryService directoryService = null,
				Func<string, ISQLiteConnectionProvider> connectionProviderFactory = null)
			: base("ManufacturingOptionsMelverexExport.db", "Manufacturing Options", directoryService, connectionProviderFactory)
		{
		}

		public override Type ComponentType => typeof(IMelverexManufacturingOptionsSQLiteConnectionProvider);
	}
}
