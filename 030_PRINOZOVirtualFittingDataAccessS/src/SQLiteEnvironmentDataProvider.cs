/*
 * Loads the default environment name for each preset of one hearing aid configuration from the
 * SQLite product database and returns them as an EnvironmentConfiguration keyed by preset index.
 * GetEnvironmentConfiguration runs one joined query through the inherited query helper and then
 * turns the rows into a dictionary.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class SQLiteEnvironmentDataProvider : SQLiteHearingAidProductDataProviderBase, IEnvironmentConfigurationProvider
	{
		[NeedsDependency]
		private readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;

		public class MelverexPresetDefaultDataRecord
		{
			public int PresetIndex { get; set; }
			public string EnvironmentName { get; set; }
		}

		/// <summary>
		/// Declared here but filled and read by SQLitePresetConfigurationProvider. Each record
		/// holds one capability name assigned to one preset.
		/// </summary>
		public class MelverexPresetCapabilityDataRecord
		{
			public int PresetIndex { get; set; }
			public string Capability { get; set; }
		}

		protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider => _connectionProvider;

		public IEnvironmentConfiguration GetEnvironmentConfiguration(int hearingAidConfigurationId)
		{
			var melverexPresetDefaultDataRecords = MelverexPresetDefaultDataRecords(hearingAidConfigurationId);

			return new EnvironmentConfiguration
			{
				EnvironmentDefaults = melverexPresetDefaultDataRecords
					.OrderBy(x => x.PresetIndex)
					.ToDictionary(pd => pd.PresetIndex, pd => new EnvironmentName(pd.EnvironmentName)),
			};
		}

		private ICollection<MelverexPresetDefaultDataRecord> MelverexPresetDefaultDataRecords(int hearingAidConfigurationId)
		{
			return ExecuteHearingAidConfigurationQuery<MelverexPresetDefaultDataRecord>(@"
				SELECT 
					pd.PRESET_INDEX AS PresetIndex,
					pd.ENVIRONMENT_NAME AS EnvironmentName
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN PRESET_DEFAULT pd ON pd.HEARING_AID_CONFIGURATION_ID = hac.ID
				WHERE hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?", hearingAidConfigurationId);
		}
	}
}
