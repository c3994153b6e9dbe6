/*
 * Reads the firmware configuration strings mapped to one hearing aid configuration, highest
 * sortable version first. Both public methods share one private query builder; the default lookup
 * first asks only for rows flagged as default, repeats the query unfiltered if none come back, and
 * keeps the first row either way.
 */
namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using PRINOZO.Common.ComponentFramework;

	public class SQLiteFirmwareConfigurationDataProvider : MelverexSegmentSQLiteDataProviderBase, IFirmwareConfigurationDataProvider
	{
		[NeedsDependency]
		private readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;

		protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider => this._connectionProvider;

		public FirmwareConfigDataRecord GetDefaultFirmwareConfigurationForSimulation(int hearingAidConfigurationId)
		{
			var configs = this.GetAllFirmwareConfigurations_Private(hearingAidConfigurationId, onlyReturnDefault: true);

			// If no default configuration is mapped to this hearing aid configuration,
			// fall back to all mapped configurations, most recent first
			if (configs.Count == 0)
			{
				configs = this.GetAllFirmwareConfigurations_Private(hearingAidConfigurationId, onlyReturnDefault: false);
			}

			// Because rows come sorted by descending version, this is the newest candidate; with
			// no mapped configurations at all it yields the record type's default value.
			return configs.FirstOrDefault();
		}

		public ICollection<FirmwareConfigDataRecord> GetAllFirmwareConfigurationsMappedToHearingAidConfiguration(int hearingAidConfigurationId)
		{
			return GetAllFirmwareConfigurations_Private(hearingAidConfigurationId, onlyReturnDefault: false);
		}

		private ICollection<FirmwareConfigDataRecord> GetAllFirmwareConfigurations_Private(int hearingAidConfigurationId, bool onlyReturnDefault)
		{
			// The match is on AID_STORAGE_HEARING_AID_CONFIGURATION_ID, not the table's own ID,
			// and {0} marks where an optional extra WHERE condition is spliced in.
			string queryString =
				@"
					SELECT fwConfig.FIRMWARE_CONFIGURATION_STRING as FirmwareConfigurationString
					FROM HEARING_AID_CONFIGURATION haConfig 
						INNER JOIN SUPPORTED_FIRMWARE_CONFIGURATION configMap ON haConfig.ID = configMap.HEARING_AID_CONFIGURATION_ID
						INNER JOIN FIRMWARE_CONFIGURATION fwConfig ON configMap.FIRMWARE_CONFIGURATION_ID = fwConfig.ID
					WHERE haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
					{0}
					ORDER BY fwConfig.SORTABLE_VERSION_BIG_INT DESC
				";

			if (onlyReturnDefault)
			{
				var condition = " AND configMap.DEFAULT_VALUE = 1 ";
				queryString = string.Format(CultureInfo.InvariantCulture, queryString, condition);
			}
			else
			{
				queryString = string.Format(CultureInfo.InvariantCulture, queryString, "");
			}

			 // The ID goes in twice: as ExecuteQuery's leading argument and as the value bound to
			 // the query's single ? placeholder.
			 return ExecuteQuery<FirmwareConfigDataRecord>(hearingAidConfigurationId, queryString, hearingAidConfigurationId);
		}
	}
}
