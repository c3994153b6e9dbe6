using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;


namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class SQLiteFirmwareConfigurationDataProvider : MelverexSegmentSQLiteDataProviderBase, IFirmwareConfigurationDataProvider
	{
#pragma warning disable 649

		[NeedsDependency]
		private readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;

#pragma warning restore 649


        #region Overrides of MelverexSegmentSQLiteDataProviderBase

        protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider
        {
            get { return _connectionProvider; }
        }

        #endregion


        public FirmwareConfigDataRecord GetDefaultFirmwareConfigurationForSimulation(int hearingAidConfigurationId)
        {
            // There may be no default for this product, but there should always be at least one result returned
            // because otherwise this means that Virtual Fitting does not support that hearing aid configuration.
            // So if there are no results when we query for the default, we should run it again without the
            // validation requirement on the default.
            var results = GetAllFirmwareConfigurations_Private(hearingAidConfigurationId, true);

            // With no default marked, the unfiltered query's newest configuration becomes the
            // fallback.
            if (results.Count == 0)
                results = GetAllFirmwareConfigurations_Private(hearingAidConfigurationId, false);

            // Null only when the configuration has no supported firmware configuration at all.
            return results.FirstOrDefault();
        }


        /// <summary>
        /// Results come newest version first, and the list is empty when nothing is mapped.
        /// </summary>
        public ICollection<FirmwareConfigDataRecord> GetAllFirmwareConfigurationsMappedToHearingAidConfiguration(int hearingAidConfigurationId)
        {
            return GetAllFirmwareConfigurations_Private(hearingAidConfigurationId, false);
        }


        private ICollection<FirmwareConfigDataRecord> GetAllFirmwareConfigurations_Private(int hearingAidConfigurationId, bool onlyReturnDefault)
        {
            // {0} is filled with an extra AND filter or with nothing, so the WHERE clause stays
            // valid either way. The descending version order puts the newest configuration first.
            string queryString = @"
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
                var whereClause = " AND configMap.DEFAULT_VALUE = 1 ";
                // Invariant culture keeps the formatted SQL independent of the machine's locale.
                // The filter text is a constant, so no caller input reaches the SQL text.
                queryString = string.Format(CultureInfo.InvariantCulture, queryString, whereClause);
            }
            else
                queryString = string.Format(CultureInfo.InvariantCulture, queryString, "");


            // The configuration id is bound to the single ? placeholder rather than formatted into
            // the SQL.
            return ExecuteQuery<FirmwareConfigDataRecord>(hearingAidConfigurationId, queryString, hearingAidConfigurationId);
        }
    }
}
