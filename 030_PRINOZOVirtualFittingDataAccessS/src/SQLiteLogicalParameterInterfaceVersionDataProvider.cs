/*
 * Looks up the logical parameter interface version for one hearing aid configuration and firmware
 * configuration string. It joins the configuration to its supported firmware configurations and
 * their supported LPI versions, filtered to the firmware configuration whose string matches.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using System.Linq;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class SQLiteLogicalParameterInterfaceVersionDataProvider : MelverexSegmentSQLiteDataProviderBase, ILogicalParameterInterfaceVersionDataProvider
	{
		[NeedsDependency]
		private readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;

		protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider => _connectionProvider;

		/// <summary>
		/// Rows are sorted by LPI_VERSION_BIG_INT in descending order, so FirstOrDefault returns
		/// the highest version supported for that pair. When no row matches, the result is null.
		/// </summary>
		public LogicalParameterInterfaceVersionDataRecord GetLogicalParameterInterfaceVersionDataWithFirmwareConfig(
			int hearingAidConfigurationId,
			string firmwareConfigString)
		{
			return ExecuteQuery<LogicalParameterInterfaceVersionDataRecord>(
				hearingAidConfigurationId,
				@"
				SELECT 
					lpiVersion.LPI_VERSION_BIG_INT as LogicalParameterInterfaceVersionInt64
				FROM HEARING_AID_CONFIGURATION haConfig 
					INNER JOIN SUPPORTED_FIRMWARE_CONFIGURATION supportedFwConfigMap ON haConfig.ID = supportedFwConfigMap.HEARING_AID_CONFIGURATION_ID
					INNER JOIN SUPPORTED_LPI_VERSION lpiMap ON supportedFwConfigMap.FIRMWARE_CONFIGURATION_ID = lpiMap.FIRMWARE_CONFIGURATION_ID
					INNER JOIN FIRMWARE_CONFIGURATION fwConfigMap on supportedFwConfigMap.FIRMWARE_CONFIGURATION_ID = fwConfigMap.ID
					INNER JOIN LPI_VERSION lpiVersion ON lpiMap.LPI_VERSION_ID = lpiVersion.ID
				WHERE haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				  AND fwConfigMap.FIRMWARE_CONFIGURATION_STRING = ?
				ORDER BY lpiVersion.LPI_VERSION_BIG_INT DESC
			", hearingAidConfigurationId, firmwareConfigString).FirstOrDefault();
		}
	}
}
