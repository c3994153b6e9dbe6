using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils.Caching;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	/// <summary>
	/// Finds other hearing aid configurations that could replace a given one by a receiver or
	/// matrix change, and picks a manufacturing default matrix from them.
	/// </summary>
	public class SQLiteAcousticValuesSelectionDataProvider : MelverexMasterSQLiteDataProviderBase, IAcousticOptionsSelectionDataProvider
	{
		[NeedsDependency]
		private readonly IMelverexMasterSQLiteConnectionProvider _connectionProvider;

		[NeedsDependency]
		private readonly IApplicationCache _applicationCache;

		protected override IMelverexMasterSQLiteConnectionProvider MasterConnectionProvider => _connectionProvider;

		/// <summary>
		/// Returns the data for the manufacturing default matrix of Zenrovio HA2 GEn3 and newer product configurations
		/// This was reverse engineered from SOPHIA 6.3.6 logic that was used for performing an AID.
		/// </summary>
		/// <param name="hearingAidConfigurationId"></param>
		/// <returns>The matrix configuration details</returns>
		public MatrixWithReceiverTypeList GetManufacturingDefaultMatrixPiccolo(int hearingAidConfigurationId)
		{
			// Candidates share product profile, tier, style and circuit configuration with the
			// origin aid.
			var otherAids = GetReceiverChangeCandidateConfigurations(hearingAidConfigurationId, true);
			return FilterMatricesForManufacturingDefault(otherAids);
		}

		/// <summary>
		/// Returns the data for the manufacturing default matrix of Zenrovio SSI (HA1 and HA1.5) product configurations
		/// This was reverse engineered from SOPHIA 6.3.6 logic that was used for performing an AID.
		/// </summary>
		/// <param name="hearingAidConfigurationId"></param>
		/// <returns>The matrix configuration details</returns>
		public MatrixWithReceiverTypeList GetManufacturingDefaultMatrixSSI(int hearingAidConfigurationId)
		{
			// Candidates share legacy product family, style and legacy circuit feature package
			// with the origin aid.
			var otherAids = GetReceiverChangeCandidateConfigurationsLegacyWithFullCircuitFilter(hearingAidConfigurationId);
			return FilterMatricesForManufacturingDefault(otherAids);
		}

		private MatrixWithReceiverTypeList FilterMatricesForManufacturingDefault(IEnumerable<MatrixWithReceiverTypeList> candidateMatrices)
		{
			const int MatrixGainToFilter = 50;
			const int MatrixOutputToFilterFirstForManufacturingDefault = 114;
			const int MatrixOutputToFilterSecondForManufacturingDefault = 115;

			// Sort by gain and then select first one that has a gain greater than 40
			var selectedMatrix = candidateMatrices.OrderBy(m => m.Matrix.Gain).First(m => m.Matrix.Gain > 40);

			// A pick of gain 50 and output 114 is swapped for a gain 50, output 115 candidate when
			// one exists; otherwise the 114 pick stays. Example: gains 35, 50/114, 50/115, 60 give
			// 50/115.
			if (selectedMatrix.Matrix.Gain == MatrixGainToFilter && selectedMatrix.Matrix.Output == MatrixOutputToFilterFirstForManufacturingDefault)
			{
				var matchingMatrix = candidateMatrices.FirstOrDefault(m => m.Matrix.Gain == MatrixGainToFilter && m.Matrix.Output == MatrixOutputToFilterSecondForManufacturingDefault);
				if (matchingMatrix != null)
				{
					selectedMatrix = matchingMatrix;
				}
			}

			return selectedMatrix;
		}

		/// <inheritdoc />
		public IReadOnlyList<MatrixWithReceiverTypeList> GetReceiverChangeCandidateConfigurations(int hearingAidConfigurationId, bool filterCircuitConfigurations = false)
		{
			// Updated caching version number in late 2024 to flush cached result due to data fix
			return _applicationCache.GetCache<ReceiverChangeCandidateCacheKey, IReadOnlyList<MatrixWithReceiverTypeList>>("OtherRicConfigurations2", version: 2)
			                        .AddOrGetExisting(
				                        new ReceiverChangeCandidateCacheKey(hearingAidConfigurationId, filterCircuitConfigurations),
				                        () => ExecuteGetReceiverChangeCandidateConfigurations2(hearingAidConfigurationId, filterCircuitConfigurations));
		}

		private IReadOnlyList<MatrixWithReceiverTypeList> GetReceiverChangeCandidateConfigurationsLegacyWithFullCircuitFilter(int hearingAidConfigurationId)
		{
			// Cached per configuration ID alone, since this query always applies the legacy
			// circuit filter.
			return _applicationCache.GetCache<int, IReadOnlyList<MatrixWithReceiverTypeList>>("OtherRicConfigurationsLegacy", version: 2)
			                        .AddOrGetExisting(hearingAidConfigurationId,
			                                          () => ExecuteGetReceiverChangeCandidateConfigurationsLegacyWithFullCircuitFilter(hearingAidConfigurationId));
		}

		private IReadOnlyList<MatrixWithReceiverTypeList> ExecuteGetReceiverChangeCandidateConfigurations2(int hearingAidConfigurationId, bool filterCircuitConfiguration)
		{
			// Note that because of the modifications to these IDs for sales channels (primarily for Reserve), we cannot group
			// by circuit configuration when we have multiple options for the HA2 Microstar (Gen2) models.
			string commonThirdPartyFilter;
			// The filter is pasted into the join condition as fixed text, not a value, so only the
			// configuration ID is a bound parameter.
			if (filterCircuitConfiguration)
			{
				commonThirdPartyFilter = $" AND{Environment.NewLine}" +
				                         $"\t\tcandidateAids.CIRCUIT_CONFIGURATION_ID = originAid.CIRCUIT_CONFIGURATION_ID";
			}
			else
			{
				commonThirdPartyFilter = "";
			}

			// The origin aid is joined to itself as a candidate, so the result includes the
			// starting configuration when the ID exists; an unknown ID gives an empty list.
			string query = $@"SELECT
	candidateAids.AID_STORAGE_HEARING_AID_CONFIGURATION_ID as HearingAidConfigurationId,
	candidateAids.MATRIX_PEAK_OUTPUT AS MatrixOutput,
	candidateAids.MATRIX_MAX_GAIN AS MatrixGain,
	candidateAids.RIC_RECEIVER_TYPES AS SupportedRicReceiverTypes
FROM HEARING_AID_CONFIGURATION candidateAids
	INNER JOIN HEARING_AID_CONFIGURATION originAid ON
		candidateAids.PRODUCT_PROFILE_ID = originAid.PRODUCT_PROFILE_ID AND
		candidateAids.TIER_ID = originAid.TIER_ID AND
		candidateAids.STYLE_ID = originAid.STYLE_ID" + commonThirdPartyFilter + @"
WHERE originAid.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

			var data = ExecuteQuery<RicMatrixData>(query, hearingAidConfigurationId);

			var toReturn = new List<MatrixWithReceiverTypeList>();

			foreach (var aidInfo in data)
			{
				// note that I'm not fixing the type here
				var matrix = new Matrix(aidInfo.MatrixOutput, aidInfo.MatrixGain);
				
				// The receiver column is a bit field that gets decoded into a list of receiver
				// types.
				var receiverTypes = SQLiteRicReceiverDataProvider.GetRicReceiverTypesFromDatabaseBitField(aidInfo.SupportedRicReceiverTypes);

				var matrixAndReceiver = new MatrixWithReceiverTypeList(aidInfo.HearingAidConfigurationId, matrix, receiverTypes);
				toReturn.Add(matrixAndReceiver);
			}

			return toReturn;
		}

		private IReadOnlyList<MatrixWithReceiverTypeList> ExecuteGetReceiverChangeCandidateConfigurationsLegacyWithFullCircuitFilter(int hearingAidConfigurationId)
		{
			// Note that because of the modifications to these IDs for sales channels (primarily for Reserve), we cannot group
			// by circuit configuration when we have multiple options for the HA2 Microstar (Gen2) models.
			var data = ExecuteQuery<RicMatrixData>(@"
				SELECT
					candidateAids.AID_STORAGE_HEARING_AID_CONFIGURATION_ID as HearingAidConfigurationId,
					candidateAids.MATRIX_PEAK_OUTPUT AS MatrixOutput,
					candidateAids.MATRIX_MAX_GAIN AS MatrixGain,
					candidateAids.RIC_RECEIVER_TYPES AS SupportedRicReceiverTypes
				FROM HEARING_AID_CONFIGURATION candidateAids
					INNER JOIN HEARING_AID_CONFIGURATION originAid ON
						candidateAids.LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID = originAid.LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID AND
						candidateAids.STYLE_ID = originAid.STYLE_ID AND
						candidateAids.LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID = originAid.LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID
				WHERE originAid.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				", hearingAidConfigurationId);

			var toReturn = new List<MatrixWithReceiverTypeList>();

			foreach (var aidInfo in data)
			{
				// note that I'm not fixing the type here
				var matrix = new Matrix(aidInfo.MatrixOutput, aidInfo.MatrixGain);

				var receiverTypes = SQLiteRicReceiverDataProvider.GetRicReceiverTypesFromDatabaseBitField(aidInfo.SupportedRicReceiverTypes);
				
				var matrixAndReceiver = new MatrixWithReceiverTypeList(aidInfo.HearingAidConfigurationId, matrix, receiverTypes);
				toReturn.Add(matrixAndReceiver);
			}

			return toReturn;
		}

		// This exists for a very quick query and cannot be handled as easily as our other collection types.
		private class RicMatrixData
		{
			/// <summary>
			/// Property names must match the column aliases in the queries, because rows are mapped
			/// by name.
			/// </summary>
			public int HearingAidConfigurationId { get; set; }

			public int MatrixOutput { get; set; }

			public int MatrixGain { get; set; }

			public int SupportedRicReceiverTypes { get; set; }
		}

		/// <summary>
		/// A record, so two keys with the same ID and flag are equal and hit the same cache entry.
		/// </summary>
		private record ReceiverChangeCandidateCacheKey(int HearingAidConfigurationId, bool FilterCircuitConfiguration);
	}
}
