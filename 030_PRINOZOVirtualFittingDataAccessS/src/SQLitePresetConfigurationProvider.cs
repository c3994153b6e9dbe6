/*
 * Builds a PresetConfiguration from the capability names assigned to each preset of one hearing
 * aid configuration. The query returns one row per preset and capability. GetPresetConfiguration
 * folds these rows into one PresetInfo per preset index and sets a flag for each recognized
 * capability name.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class SQLitePresetConfigurationProvider : SQLiteHearingAidProductDataProviderBase, IPresetConfigurationDataProvider
	{
		[NeedsDependency]
		private readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;

		private const string FittingPresetString = "Fitting";
		private const string MobilePresetString = "Mobile";
		private const string AutoStreamingPresetString = "AutoStreaming";
		private const string InputReferredSpeechPlaybackPresetString = "InputReferredSpeechPlayback";
		private const string CloudCapablePresetString = "CloudCapable";

		protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider => _connectionProvider;

		public IPresetConfiguration GetPresetConfiguration(int hearingAidConfigurationId)
		{
			var melverexPresetCapabilityDataRecords = GetMelverexPresetCapabilityDataRecords(hearingAidConfigurationId);

			var presetCapabilities = new Dictionary<int, PresetInfo>();
			foreach (var melverexPresetCapabilityDataRecord in melverexPresetCapabilityDataRecords)
			{
				var index = melverexPresetCapabilityDataRecord.PresetIndex;
				var capability = melverexPresetCapabilityDataRecord.Capability;
				PresetInfo presetInfo;
				// The first row for an index creates its PresetInfo using case-insensitive
				// comparisons. A name that matches none of the five constants leaves every flag
				// false and raises no error.
				if (!presetCapabilities.TryGetValue(index, out presetInfo))
				{
					presetCapabilities.Add(
						index,
						new PresetInfo
						{
							IsFitting = capability.Equals(FittingPresetString, StringComparison.OrdinalIgnoreCase),
							IsMobile = capability.Equals(MobilePresetString, StringComparison.OrdinalIgnoreCase),
							IsAutoStreaming = capability.Equals(AutoStreamingPresetString, StringComparison.OrdinalIgnoreCase),
							IsInputReferredSpeechPlayback = capability.Equals(InputReferredSpeechPlaybackPresetString, StringComparison.OrdinalIgnoreCase),
							IsCloudCapable = capability.Equals(CloudCapablePresetString, StringComparison.OrdinalIgnoreCase),
						});
				}
				else
				{
					// Later rows for the same index match case-sensitively and throw
					// ArgumentException for any other name. For example, rows (0, "Fitting") and
					// (0, "Mobile") set IsFitting from the first row and IsMobile in this switch.
					switch (capability)
					{
						case FittingPresetString:
							presetInfo.IsFitting = true;
							break;
						case MobilePresetString:
							presetInfo.IsMobile = true;
							break;
						case AutoStreamingPresetString:
							presetInfo.IsAutoStreaming = true;
							break;
						case InputReferredSpeechPlaybackPresetString:
							presetInfo.IsInputReferredSpeechPlayback = true;
							break;
						case CloudCapablePresetString:
							presetInfo.IsCloudCapable = true;
							break;
						default:
							throw new ArgumentException("Unknown preset capability");
					}
				}
			}

			return new PresetConfiguration(presetCapabilities);
		}

		/// <summary>
		/// Reuses the capability record type declared in SQLiteEnvironmentDataProvider. The SQL
		/// aliases match its PresetIndex and Capability properties.
		/// </summary>
		private ICollection<SQLiteEnvironmentDataProvider.MelverexPresetCapabilityDataRecord> GetMelverexPresetCapabilityDataRecords(int hearingAidConfigurationId)
		{
			return ExecuteHearingAidConfigurationQuery<SQLiteEnvironmentDataProvider.MelverexPresetCapabilityDataRecord>(@"
						SELECT
								pca.PRESET_INDEX AS PresetIndex,
								pc.NAME AS Capability
							FROM HEARING_AID_CONFIGURATION hac
							INNER JOIN PRESET_CAPABILITY_ASSIGNMENT pca on pca.HEARING_AID_CONFIGURATION_ID = hac.ID
							INNER JOIN PRESET_CAPABILITY pc on pca.PRESET_CAPABILITY_ID = pc.ID
							WHERE hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?", hearingAidConfigurationId);
		}
	}
}
