using System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Opens FirmwareUpgradeMelverexExport.db under the common data path, creating the connection
	/// provider only on first use.
	/// </summary>
	public class MelverexDeviceFirmwareUpdateSQLiteConnectionProvider : MelverexExportSQLiteConnectionProvider, IMelverexDeviceFirmwareUpdateSQLiteConnectionProvider
	{
		public MelverexDeviceFirmwareUpdateSQLiteConnectionProvider(IDirectoryService directoryService = null,
				Func<string, ISQLiteConnectionProvider> connectionProviderFactory = null)
			: base("FirmwareUpgradeMelverexExport.db", "Firmware Update", directoryService, connectionProviderFactory)
		{
		}

		public override Type ComponentType => typeof(IMelverexDeviceFirmwareUpdateSQLiteConnectionProvider);
	}
}
