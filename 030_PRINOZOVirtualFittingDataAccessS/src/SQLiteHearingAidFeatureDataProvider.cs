/*
 * Builds the merged feature data for one hearing aid configuration and firmware configuration
 * version, and caches the result for each pair of the two. The uncached path reads an encoded list
 * of feature data ids. It loads the serialized blobs whose firmware range covers the version,
 * deserializes each one and merges them by feature name, then requires a MECO feature. When a
 * catalog id was given, it strips emergency, personal assistant and tinnitus options for certain
 * catalogs. It then writes Fast Pair brand and series capabilities, and removes Fast Pair
 * adjustments when that brand and series pair is not configured. All filters edit the merged
 * dictionary in place before it is returned.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	public class SQLiteHearingAidFeatureDataProvider : SQLiteHearingAidProductDataProviderBase, IHearingAidFeatureDataProvider
	{
		[NeedsDependency]
		private readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;
		[NeedsDependency]
		private readonly IApplicationCache _applicationCache;
		[NeedsDependency]
		private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

		/// <summary>
		/// Turns each FEATURE_DATA blob into a map from feature name to FeatureData. The
		/// constructor uses GpbSerializer when no serializer is passed.
		/// </summary>
		private readonly ISerializer<IDictionary<string, FeatureData>> _featureDataSerializer;

		/// <summary>
		/// The two capability names are the keys that SetupFastPairCapabilities writes and
		/// FilterFastPairFeatureSupport reads back.
		/// </summary>
		public const string FittingConfigurationFeatureName = "Fitting Configuration";
		public const string GoogleFastPairBrandCapabilityName = "FastPairBrand";
		public const string UntranslatedZenrovioMarketingSeriesCapabilityName = "UntranslatedZenrovioMarketingSeries";
		public const string IsGoogleFastPairEnabledAdjustmentName = "IsFastPairEnabled";

		/// <summary>
		/// When null, every catalog-specific filter and both Fast Pair steps are skipped.
		/// </summary>
		private int? _catalogId;

		public class MelverexFeatureDataRecord
		{
			public byte[] Data { get; set; }
		}

		protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider => _connectionProvider;

		public SQLiteHearingAidFeatureDataProvider(
			int? catalogId,
			ISerializer<IDictionary<string, FeatureData>> featureDataSerializer = null)
		{
			_featureDataSerializer = featureDataSerializer ?? new GpbSerializer<IDictionary<string, FeatureData>>();
			_catalogId = catalogId;
		}

		public IReadOnlyDictionary<string, FeatureData> GetFeatureData(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			// Results are cached under the pair of configuration id and firmware version.
			// GetFeatureDataPrivate is supplied as the factory for that key.
			return _applicationCache.GetCache<Tuple<int, FirmwareConfigurationVersion>, IReadOnlyDictionary<string, FeatureData>>("FeatureData", 2)
				.AddOrGetExisting(
					Tuple.Create(hearingAidConfigurationId, firmwareConfigurationVersion),
					() => GetFeatureDataPrivate(hearingAidConfigurationId, firmwareConfigurationVersion));
		}

		private IReadOnlyDictionary<string, FeatureData> GetFeatureDataPrivate(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			// A null version throws before any query runs.
			firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
			var featureDataIdCommaSepList = GetFeatureData_Part1(hearingAidConfigurationId, firmwareConfigurationVersion);
			var featureDataRows = GetFeatureData_Part2(hearingAidConfigurationId, firmwareConfigurationVersion, featureDataIdCommaSepList);

			var featureData = new Dictionary<string, FeatureData>(20);

			foreach (var featureDataRow in featureDataRows)
			{
				IDictionary<string, FeatureData> featureDataDeserialized;
				// One row's blob can hold several features, and the same feature name can appear
				// in more than one row.
				using (var memoryStream = new MemoryStream(featureDataRow.Data))
				{
					featureDataDeserialized = _featureDataSerializer.Deserialize(memoryStream);
				}
				foreach (var item in featureDataDeserialized)
				{
					// A later row for a known feature merges into the first stored instance.
					// Adjustments are added with Add, so a repeated adjustment name throws
					// ArgumentException. Capabilities keep the first value seen for a key. The
					// query has no ORDER BY, so which duplicate capability wins depends on the
					// order in which rows come back.
					if (featureData.ContainsKey(item.Key))
					{
						// feature data already initialized
						if (item.Value.AdjustmentDataDictionary != null)
						{
							foreach (var adjData in item.Value.AdjustmentDataDictionary)
							{
								featureData[item.Key].AdjustmentDataDictionary.Add(adjData.Key, adjData.Value);
							}
						}
						if (item.Value.Capabilities != null)
						{
							foreach (var capData in item.Value.Capabilities)
							{
								if (!featureData[item.Key].Capabilities.ContainsKey(capData.Key))
								{
									featureData[item.Key].Capabilities.Add(capData.Key, capData.Value);
								}
							}
						}

					}
					else
					{
						// intialize feature data
						featureData.Add(item.Key, item.Value);
						// The first instance is stored as it is, and any null dictionaries are
						// replaced by empty ones. This lets the merge branch and the filters below
						// use them without null checks.
						if (item.Value.AdjustmentDataDictionary == null)
						{
							item.Value.AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>();
						}
						if (item.Value.Capabilities == null)
						{
							item.Value.Capabilities = new Dictionary<string, string>();
						}

					}
				}
			}

			// This is checked only after every row is merged, so MECO may come from any row.
			if (!featureData.ContainsKey("MECO"))
			{
				throw new InvalidOperationException("This instrument has no MECO data in Melverex.");
			}

			// SetupFastPairCapabilities must run before FilterFastPairFeatureSupport. That method
			// reads the two capabilities by indexer and would throw KeyNotFoundException if they
			// had not been added.
			FilterEmergencyManagementFeatures(featureData);
			FilterPersonalAssistantFeatures(featureData);
			FilterTinnitusFeatures(featureData);
			SetupFastPairCapabilities(featureData, hearingAidConfigurationId);
			FilterFastPairFeatureSupport(featureData);
			return featureData;
		}

		/// <summary>
		/// Adds two capabilities to the Fitting Configuration feature: the brand of the catalog,
		/// and the untranslated marketing series of the first marketing configuration. The series
		/// is an empty string when the list is null or empty. Capabilities.Add throws if either key
		/// is already present in the merged data.
		/// </summary>
		private void SetupFastPairCapabilities(Dictionary<string, FeatureData> featureDataDeserialized, int hearingAidConfigurationId)
		{
			if (_catalogId.HasValue)
			{
				// Put Fast Pair capabilities in Feature metadata.
				var marketedHearingAidConfigurations = _instrumentConfigurationProvider.GetAllMarketingConfigurationsForHearingAidConfiguration(hearingAidConfigurationId);
				var untranslatedZenrovioMarketingSeries = marketedHearingAidConfigurations?.FirstOrDefault()?.UntranslatedZenrovioMarketingSeries;
				var brand = new Brand(_instrumentConfigurationProvider.GetBrandOfCatalog(_catalogId.Value));
				if (featureDataDeserialized.ContainsKey(FittingConfigurationFeatureName))
				{
					var fittingConfigData = featureDataDeserialized[FittingConfigurationFeatureName];
					fittingConfigData.Capabilities.Add(GoogleFastPairBrandCapabilityName, brand.ToString());
					fittingConfigData.Capabilities.Add(UntranslatedZenrovioMarketingSeriesCapabilityName, untranslatedZenrovioMarketingSeries ?? string.Empty);
				}
			}
		}

		/// <summary>
		/// Removes up to three Fast Pair adjustments from Fitting Configuration when the (brand,
		/// series) tuple rebuilt from its capabilities is not a key of
		/// FastPairConfiguration.GoogleFastPairValuesByBrand. For example, a brand with an empty
		/// series is looked up as (brand, "") and is removed unless that exact key exists.
		/// </summary>
		private void FilterFastPairFeatureSupport(Dictionary<string, FeatureData> featureDataDeserialized)
		{
			if (_catalogId.HasValue && featureDataDeserialized.ContainsKey(FittingConfigurationFeatureName))
			{
				var fittingConfigData = featureDataDeserialized[FittingConfigurationFeatureName];
				var brand = new Brand(fittingConfigData.Capabilities[GoogleFastPairBrandCapabilityName]);
				var untranslatedZenrovioMarketingSeries = fittingConfigData.Capabilities[UntranslatedZenrovioMarketingSeriesCapabilityName];
				if (!FastPairConfiguration.GoogleFastPairValuesByBrand.ContainsKey((brand, untranslatedZenrovioMarketingSeries)))
				{
					if (fittingConfigData.AdjustmentDataDictionary.ContainsKey(
						"FastPairAntiSpoofingPrivateKeyParameterHolder"))
					{
						fittingConfigData.AdjustmentDataDictionary.Remove(
							"FastPairAntiSpoofingPrivateKeyParameterHolder");
					}
					if (fittingConfigData.AdjustmentDataDictionary.ContainsKey(
						"FastPairModelIdParameterHolder"))
					{
						fittingConfigData.AdjustmentDataDictionary.Remove(
							"FastPairModelIdParameterHolder");
					}
					if (fittingConfigData.AdjustmentDataDictionary.ContainsKey(
						IsGoogleFastPairEnabledAdjustmentName))
					{
						fittingConfigData.AdjustmentDataDictionary.Remove(
							IsGoogleFastPairEnabledAdjustmentName);
					}
				}
			}
		}

		/// <summary>
		/// For catalog ids 770, 772 and 777 it does three things: it drops the Emergency Management
		/// feature, it removes the ManualAlert position of the GestureExtendedPress user control,
		/// and it removes the adjustments of four emergency indicators. Any missing feature or
		/// adjustment is skipped. Other ids leave the data unchanged.
		/// </summary>
		private void FilterEmergencyManagementFeatures(Dictionary<string, FeatureData> featureDataDeserialized)
		{
			if (_catalogId != null)
			{
				switch (_catalogId)
				{
					case 770:
					case 772:
					case 777:
						const string emergencyManagementFeatureName = "Emergency Management";
						if (featureDataDeserialized.ContainsKey(emergencyManagementFeatureName))
						{
							featureDataDeserialized.Remove(emergencyManagementFeatureName);
						}

						const string userControlsFeatureDataName = "User Controls";
						if (featureDataDeserialized.ContainsKey(userControlsFeatureDataName))
						{
							var userControlsFeatureData = featureDataDeserialized[userControlsFeatureDataName];
							const string emergencyGestureName = "GestureExtendedPress";
							if (userControlsFeatureData.AdjustmentDataDictionary.ContainsKey(emergencyGestureName))
							{
								RemovePosition(userControlsFeatureData.AdjustmentDataDictionary[emergencyGestureName],
									"ManualAlert");
							}
						}

						var indicatorsFeatureName = "Indicators";
						if (featureDataDeserialized.ContainsKey(indicatorsFeatureName))
						{
							var indicatorsFeatureData = featureDataDeserialized[indicatorsFeatureName];
							RemoveMultipleIndicatorAdjustments(indicatorsFeatureData.AdjustmentDataDictionary,
								"EmergencyManagementAlertCanceledIndicator");
							RemoveMultipleIndicatorAdjustments(indicatorsFeatureData.AdjustmentDataDictionary,
								"EmergencyManagementAlertReceivedIndicator");
							RemoveMultipleIndicatorAdjustments(indicatorsFeatureData.AdjustmentDataDictionary,
								"EmergencyManagementAlertSentIndicator");
							RemoveMultipleIndicatorAdjustments(indicatorsFeatureData.AdjustmentDataDictionary,
								"EmergencyManagementCommunicationFailureIndicator");
						}
						break;				
				}
			}
		}

		/// <summary>
		/// Only for catalog ids 770 and 772, it removes the PersonalVoiceAssistant position from
		/// the GestureTap user control and the adjustments of the two personal assistant
		/// indicators.
		/// </summary>
		private void FilterPersonalAssistantFeatures(Dictionary<string, FeatureData> featureDataDeserialized)
		{
			if (_catalogId != null)
			{
				switch (_catalogId)
				{
					case 770:
					case 772:
						const string userControlsFeatureDataName = "User Controls";
						if (featureDataDeserialized.ContainsKey(userControlsFeatureDataName))
						{
							var userControlsFeatureData = featureDataDeserialized[userControlsFeatureDataName];
							const string personalVoiceAssistantGestureName = "GestureTap";
							if (userControlsFeatureData.AdjustmentDataDictionary.ContainsKey(personalVoiceAssistantGestureName))
							{
								RemovePosition(userControlsFeatureData.AdjustmentDataDictionary[personalVoiceAssistantGestureName],
									"PersonalVoiceAssistant");
							}
						}

						var indicatorsFeatureName = "Indicators";
						if (featureDataDeserialized.ContainsKey(indicatorsFeatureName))
						{
							var indicatorsFeatureData = featureDataDeserialized[indicatorsFeatureName];
							RemoveMultipleIndicatorAdjustments(indicatorsFeatureData.AdjustmentDataDictionary,
								"PersonalAssistantReadyToAssistIndicator");
							RemoveMultipleIndicatorAdjustments(indicatorsFeatureData.AdjustmentDataDictionary,
								"PersonalAssistantCommunicationFailureIndicator");
						}
						break;				
				}
			}
		}

		/// <summary>
		/// Only for catalog 777, it removes the Tinnitus position from the Environment adjustment
		/// of the Environments feature when both exist.
		/// </summary>
		private void FilterTinnitusFeatures(Dictionary<string, FeatureData> featureDataDeserialized)
		{
			if (_catalogId != null)
			{
				switch (_catalogId)
				{
					case 777:
						const string FeatureNameEnvironments = "Environments";
						const string AdjNameEnvironment = "Environment";
						const string TinnitusCustomName = "Tinnitus";
						var hasEnvFeature = featureDataDeserialized.ContainsKey(FeatureNameEnvironments);
						if (hasEnvFeature)
						{
							var envFeature = featureDataDeserialized[FeatureNameEnvironments];
							if (envFeature.AdjustmentDataDictionary.ContainsKey(AdjNameEnvironment))
							{
								RemovePosition(envFeature.AdjustmentDataDictionary[AdjNameEnvironment], TinnitusCustomName);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Removes only the first entry whose Position equals positionName from
		/// PositionMapData.Values. If nothing matches, the collection is left unchanged.
		/// </summary>
		private static void RemovePosition(AdjustmentData adjData, string positionName)
		{
			var positionDataCollection = adjData.PositionMapData.Values;
			var positionDataValue = positionDataCollection.FirstOrDefault(pmdv => pmdv.Position == positionName);
			if (positionDataValue != null)
			{
				positionDataCollection.Remove(positionDataValue);
			}
		}

		/// <summary>
		/// Reads the encoded id string stored in FEATURE_DATA_KEYS for the configuration. A null or
		/// empty result throws DataException. The decoded result is the comma-separated id string
		/// that GetFeatureData_Part2 splits.
		/// </summary>
		private string GetFeatureData_Part1(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			var idList = ExecuteHearingAidConfigurationScalarQuery<string>($@"
					SELECT FEATURE_DATA_KEYS.FEATURE_DATA_IDS
					FROM HEARING_AID_CONFIGURATION haConfig
						  INNER JOIN FEATURE_DATA_KEYS ON haConfig.FEATURE_DATA_KEYS_ID = FEATURE_DATA_KEYS.ID
					WHERE haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?",
				hearingAidConfigurationId,
				hearingAidConfigurationId);

			if (string.IsNullOrEmpty(idList))
			{
				throw new DataException("No feature data mapped to HearingAidConfigurationId: " + hearingAidConfigurationId);
			}

			return MelverexEncodingAndCompression.DecodeDeltaIdCommaList(idList);
		}

		private ICollection<MelverexFeatureDataRecord> GetFeatureData_Part2(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion, string featureDataIdCommaSepList)
		{
			// Example: "12, 40,,7" gives the ids 12, 40 and 7, because empty entries are dropped
			// and each entry is trimmed. A non-numeric entry makes long.Parse throw
			// FormatException.
			var featureDataIds = featureDataIdCommaSepList
				.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(id => long.Parse(id.Trim(), CultureInfo.InvariantCulture))
				.ToArray();
			// Creates one positional placeholder per id, so three ids give "?,?,?".
			var idPlaceholders = string.Join(",", featureDataIds.Select(id => "?"));

			// A NULL bound leaves that side open. A row is kept when MIN <= version <= MAX, both
			// compared as 64-bit integers.
			var query = $@"
							SELECT fd.DATA as Data
							FROM FEATURE_DATA fd
							 WHERE (fd.MIN_FIRMWARE_CONFIGURATION_BIG_INT IS NULL OR fd.MIN_FIRMWARE_CONFIGURATION_BIG_INT <= ?)
							  AND (fd.MAX_FIRMWARE_CONFIGURATION_BIG_INT IS NULL OR fd.MAX_FIRMWARE_CONFIGURATION_BIG_INT >= ?)
							  AND fd.ID IN ({idPlaceholders})
							";

			// The parameter order must follow the placeholder order: the version twice for the two
			// bounds, then the ids. For ids 12, 40, 7 and version v this is [v, v, 12, 40, 7].
			var parameters = new object[] { firmwareConfigurationVersion.AsInt64(), firmwareConfigurationVersion.AsInt64() }
				.Concat(featureDataIds.Cast<object>())
				.ToArray();

			return ExecuteQuery<MelverexFeatureDataRecord>(
				hearingAidConfigurationId,
				query,
				parameters);
		}

		/// <summary>
		/// Removes the adjustments named adjustmentBaseName plus each of the suffixes Enabled,
		/// Level, Style, PreCueEnabled and CueLevel, and skips any that are absent. For example,
		/// "PersonalAssistantReadyToAssistIndicator" removes
		/// "PersonalAssistantReadyToAssistIndicatorEnabled" and up to four more.
		/// </summary>
		private static void RemoveMultipleIndicatorAdjustments(
			Dictionary<string, AdjustmentData> adjustmentDataDictionary, string adjustmentBaseName)
		{
			if (adjustmentDataDictionary.ContainsKey(adjustmentBaseName + "Enabled"))
			{
				adjustmentDataDictionary.Remove(adjustmentBaseName + "Enabled");
			}
			if (adjustmentDataDictionary.ContainsKey(adjustmentBaseName + "Level"))
			{
				adjustmentDataDictionary.Remove(adjustmentBaseName + "Level");
			}
			if (adjustmentDataDictionary.ContainsKey(adjustmentBaseName + "Style"))
			{
				adjustmentDataDictionary.Remove(adjustmentBaseName + "Style");
			}
			if (adjustmentDataDictionary.ContainsKey(adjustmentBaseName + "PreCueEnabled"))
			{
				adjustmentDataDictionary.Remove(adjustmentBaseName + "PreCueEnabled");
			}
			if (adjustmentDataDictionary.ContainsKey(adjustmentBaseName + "CueLevel"))
			{
				adjustmentDataDictionary.Remove(adjustmentBaseName + "CueLevel");
			}
		}
	}
}
