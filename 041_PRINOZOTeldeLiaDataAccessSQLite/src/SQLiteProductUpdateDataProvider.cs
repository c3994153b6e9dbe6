using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProtoBuf;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Reads update paths, preservation targets and factory defaults from the firmware update
	/// database. Every public query first validates the database contract version.
	/// </summary>
	public class SQLiteProductUpdateDataProvider : SQLiteDataProviderBase, IProductUpdateDataProvider
	{
		#region Types

		/// <summary>
		/// Describes the data types that can be used for firmware defaults. This is intentionally similar, but not identical to, the set of types that can be read using the PSM.
		/// In the future, the two sets will likely converge.
		/// </summary>
		private enum SerializedParameterType : byte
		{
			/// <summary>
			/// These numbers are written into the serialized blobs, so existing values must not be
			/// renumbered.
			/// </summary>
			Int = 1,
			Byte = 2,
			EnumerationOrStringCharacters = 3,
			Double = 4,
			Boolean = 5,
			DateTimeOffset = 6,
			IntList = 7,
			ByteList = 8,
			EnumerationList = 9,
			DoubleList = 10,
			BooleanList = 11,
			DateTimeOffsetList = 12,
		}

		#endregion

		#region Constants

		/// <summary>
		/// The current highest supported QMF code contract version. This could be lifted to the base XDFUC layer someday, if it becomes needed for the PSM or other paths that need to check the DB version.
		/// </summary>
		private static readonly Version CurrentSupportedVersion = new Version(3, 2);

		#endregion

		#region Configuration

		/// <summary>
		/// Supplies the connection to the firmware update database that every query here uses.
		/// </summary>
		[NeedsDependency]
		private readonly IMelverexDeviceFirmwareUpdateSQLiteConnectionProvider _connectionProvider;

		/// <summary>
		/// Gets the SQLite connection provider.
		/// </summary>
		/// <value>
		/// The SQLite connection provider.
		/// </value>
		protected override ISQLiteConnectionProvider ConnectionProvider => _connectionProvider;

		#endregion

		/// <inheritdoc /> 
		public IReadOnlyList<ProductUpdateDataRecord> GetSupportedUpdates
		(
			FirmwareVersion sourceFirmwareVersion,
			IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
		{
			// ReSharper disable LocalizableElement

			sourceFirmwareVersion.ThrowIfNull(nameof(sourceFirmwareVersion));
			marketedHearingAidConfiguration.ThrowIfNull(nameof(marketedHearingAidConfiguration));

			// The database contract version is checked on its own connection before any data query
			// runs.
			ThrowExceptionForUnknownCodeContractVersion();

			// Something in React Native might be corrupting the values and currently passing through 3 characters of a patch version, instead of 13, 1 when no patch is passed. This is a workaround to try to construct a different query that doesn't check for that case
			var provideReactFirmwareQueryWorkaround = true;
			var sourceFirmwareQueryVersion = sourceFirmwareVersion.ToString();
			// Pre-Genesis releases with a zero build are looked up by only the first four
			// dot-separated parts of the version string, so that string must have at least four
			// parts. This branch also switches to the simpler query below.
			if (sourceFirmwareVersion.FirmwarePlatform < FirmwarePlatformFamily.Genesis &&
				sourceFirmwareVersion.Build == 0)
			{
				var splitVersionComponents = sourceFirmwareQueryVersion.Split('.');
				sourceFirmwareQueryVersion = splitVersionComponents[0] + "." + splitVersionComponents[1] + "." +
											 splitVersionComponents[2] + "." + splitVersionComponents[3];
				provideReactFirmwareQueryWorkaround = false;
			}

			var getUpdateQueryString = $@"
				SELECT
					FirmwareUpgrade.TARGET_FIRMWARE_CONFIGURATION AS TargetFirmwareConfigurationVersionString,
					FirmwareUpgrade.TARGET_LPI_VERSION AS TargetLogicalParameterInterfaceVersionString,
					TargetFirmwareRelease.DISPLAY_VERSION_STRING AS TargetFirmwareVersionString
				FROM FIRMWARE_UPGRADE FirmwareUpgrade, 
					FIRMWARE_RELEASE SourceFirmwareRelease,
					FIRMWARE_RELEASE TargetFirmwareRelease,
					FIRMWARE_UPGRADE_SOURCE_VERSION SourceVersionUpgrade";

			// The default query limits paths to those assigned to this hearing-aid configuration
			// and drops any upgrade excluded for its catalog.
			if (provideReactFirmwareQueryWorkaround)
			{   
				// This is the normally expected case, where we're accepting what we would expect for the firmware version, 
				// but I'm concerned something might be truncating or trimming a patch version, so I also want to leverage the 
				// HAC ID to find the correct path	

				getUpdateQueryString += "\r\n\t" +
					$@",
					FIRMWARE_UPGRADE_HEARING_AID_CONFIGURATION_ASSIGNMENT UpgradeHacAssignment
				WHERE SourceFirmwareRelease.ID = SourceVersionUpgrade.FIRMWARE_RELEASE_ID
					AND TargetFirmwareRelease.ID = FirmwareUpgrade.FIRMWARE_RELEASE_ID
					AND UpgradeHacAssignment.FIRMWARE_UPGRADE_ID = SourceVersionUpgrade.FIRMWARE_UPGRADE_ID
					AND SourceVersionUpgrade.FIRMWARE_UPGRADE_ID = FirmwareUpgrade.ID
					AND UpgradeHacAssignment.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = {marketedHearingAidConfiguration.HearingAidConfigurationId}
					AND SourceFirmwareRelease.DISPLAY_VERSION_STRING = ?
					AND SourceVersionUpgrade.FIRMWARE_UPGRADE_ID NOT IN (
						SELECT FIRMWARE_UPGRADE_ID FROM FIRMWARE_UPGRADE_CATALOG_EXCLUSION UpgradeCatalogExclusion
						WHERE UpgradeCatalogExclusion.FIRMWARE_UPGRADE_ID = SourceVersionUpgrade.FIRMWARE_UPGRADE_ID
							AND UpgradeCatalogExclusion.AID_STORAGE_CATALOG_ID = {marketedHearingAidConfiguration.CatalogId}
					)";
			}
			else //the React Native workaround is in effect, we could change this to use an instance of Version with a custom converter to trim or pad the incoming passed version for the query
			{
				// This clause matches on source and target release only. Unlike the other branch,
				// it applies no hearing-aid-configuration filter and no catalog exclusion, so it
				// can return paths from every configuration.
				var reactWorkaroundClause = 
					@"WHERE SourceFirmwareRelease.ID = SourceVersionUpgrade.FIRMWARE_RELEASE_ID
					AND TargetFirmwareRelease.ID = FirmwareUpgrade.FIRMWARE_RELEASE_ID
					AND SourceVersionUpgrade.FIRMWARE_UPGRADE_ID = FirmwareUpgrade.ID
					AND SourceFirmwareRelease.DISPLAY_VERSION_STRING = ?";

				getUpdateQueryString += $@"
	{reactWorkaroundClause}";
			}

			using (var DBConnection = ConnectionProvider.GetConnection())
			{
				// Both identifiers are interpolated as numbers. Only the version string is passed
				// as a query parameter.
				var results = DBConnection
							.ExecuteQuery<ProductUpdateDataRecord>(getUpdateQueryString, sourceFirmwareQueryVersion)
							.OrderByDescending(x => x.TargetVersion);

				// Sorting is by target version first. Configuration version is added as a
				// tie-breaker only when the top row has one, so a null there skips the secondary
				// sort.
				if (results.FirstOrDefault()?.TargetFirmwareConfigurationVersion != null)
				{
					results = results.ThenByDescending(x => x.TargetFirmwareConfigurationVersion);

				}
				else if (results.Any() && provideReactFirmwareQueryWorkaround)
				{ 
					//if we didn't get something back, we removed the firmware configuration version because it was null, so let's check that that's what happened
					//but only for the non React Native workaround, that's just for patch versions
					var errorMessage = $"Firmware updates were returned for source firmware version {sourceFirmwareVersion} and HAC ID {marketedHearingAidConfiguration.HearingAidConfigurationId},\r\n" +
						"but none of the update paths included a firmware configuration version. Something may be wrong with the query or the export.";
					Logger.Error(errorMessage);
					throw new InvalidOperationException(errorMessage);
				}

				return results.ToList();
			}
			// ReSharper restore LocalizableElement

		}

		/// <inheritdoc />
		public IReadOnlyCollection<LogicalEntityPreservationTarget> GetPreservationTargetsForUpdatePath(
			MarketedFirmwareVersion sourceFirmwareVersion,
			MarketedFirmwareVersion targetFirmwareVersion)
		{
			// ReSharper disable LocalizableElement
			sourceFirmwareVersion.ThrowIfNull(nameof(sourceFirmwareVersion));
			targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));

			// Preservation data exists only for Genesis and later platforms, so earlier ones throw
			// here. The defaults method below returns null instead.
			if (sourceFirmwareVersion.Version.FirmwarePlatform < FirmwarePlatformFamily.Genesis)
			{
				throw new InvalidOperationException("DFU preservation targets are not defined for pre-Genesis firmware.");
			}

			ThrowExceptionForUnknownCodeContractVersion();

			var sourceFirmwareQueryVersion = sourceFirmwareVersion.Version.ToString();
			var targetFirmwareQueryVersion = targetFirmwareVersion.Version.ToString();
			// This method attempts to get preservation details based on the target HAC ID match if one exists. 
			// If one is not found, it will fall back to the set sans HAC ID
			// This logic could change to throw if the target is not found instead of falling back in the future if we find that the DFU data will not be logically consistent
			// between firmware versions published across catalog IDs. If something similar happens with migration, make sure these kinds of things are documented
			string GetQueryString(bool includeTargetHearingAidConfigurationId)
			{
				var targetHacIdTableJoin = includeTargetHearingAidConfigurationId
					? "FIRMWARE_UPGRADE_TARGET_HEARING_AID_CONFIGURATION_ASSIGNMENT TargetHacIds,"
					: string.Empty;
				var targetHacFilterClause = includeTargetHearingAidConfigurationId
					? $"AND TargetHacIds.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = {targetFirmwareVersion.MarketedHearingAidConfiguration.HearingAidConfigurationId}"
					: string.Empty;
				var targetHacJoinClause = includeTargetHearingAidConfigurationId
					? "AND TargetHacIds.FIRMWARE_UPGRADE_ID = FirmwareUpgrades.ID"
					: string.Empty;

				// Invariant formatting keeps the interpolated IDs free of culture-specific
				// formatting. The ORDER BY fixes the order of the returned targets.
				var getPreservationQueryString = FormattableString.Invariant($@"SELECT
	UpgradePreservedParameters.LPI_CONTEXT_IDENTIFIER as ContextId,
	UpgradePreservedParameters.LPI_PARAMETER_GROUP_IDENTIFIER as GroupId,
	UpgradePreservedParameters.LPI_PARAMETER_IDENTIFIER as ParameterId,
	UpgradePreservedParameters.STARTING_INDEX as ElementIndex,
	UpgradePreservedParameters.NUMBER_OF_ELEMENTS as ElementCount
FROM FIRMWARE_UPGRADE FirmwareUpgrades,
	 {targetHacIdTableJoin}
	 FIRMWARE_UPGRADE_HEARING_AID_CONFIGURATION_ASSIGNMENT SourceHacIds,
	 FIRMWARE_UPGRADE_PRESERVED_PARAMETER UpgradePreservedParameters,
	 FIRMWARE_RELEASE FirmwareReleaseSource,
	 FIRMWARE_RELEASE FirmwareReleaseTarget,
	 FIRMWARE_UPGRADE_SOURCE_VERSION UpgradeSourceVersions
WHERE FirmwareReleaseSource.DISPLAY_VERSION_STRING = ?
	AND UpgradeSourceVersions.FIRMWARE_RELEASE_ID = FirmwareReleaseSource.ID
	AND UpgradeSourceVersions.FIRMWARE_UPGRADE_ID = FirmwareUpgrades.ID
	AND FirmwareReleaseTarget.DISPLAY_VERSION_STRING = ?
	AND FirmwareUpgrades.FIRMWARE_RELEASE_ID = FirmwareReleaseTarget.ID
	AND SourceHacIds.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = {sourceFirmwareVersion.MarketedHearingAidConfiguration.HearingAidConfigurationId}
	AND SourceHacIds.FIRMWARE_UPGRADE_ID = FirmwareUpgrades.ID
	{targetHacFilterClause}
	{targetHacJoinClause}
	AND UpgradePreservedParameters.FIRMWARE_UPGRADE_ID = FirmwareUpgrades.ID
	AND FirmwareUpgrades.ID NOT IN (
			SELECT FIRMWARE_UPGRADE_ID FROM FIRMWARE_UPGRADE_CATALOG_EXCLUSION UpgradeCatalogExclusion
			WHERE UpgradeCatalogExclusion.FIRMWARE_UPGRADE_ID = FirmwareUpgrades.ID
				AND UpgradeCatalogExclusion.AID_STORAGE_CATALOG_ID = {sourceFirmwareVersion.MarketedHearingAidConfiguration.CatalogId}
		)
ORDER BY ContextId, GroupId, ParameterId, ElementIndex");
				return	getPreservationQueryString;
 			}
			// ReSharper restore LocalizableElement

			List<LogicalEntityPreservationTarget> GetPreservationSet(PreservedParameterDataRecord[] preservationDataRecords)
			{ 
				// Records are converted in query order. If any record is rejected, the whole set
				// fails instead of a partial list being returned.
				var preservationSet = new List<LogicalEntityPreservationTarget>(preservationDataRecords.Length);

				//this may be temporary (relatively)
				//having trouble with the NonNullable class no longer playing well, it seems, so create nullable variables and handle assignment manually
				var contextId = -1;
				int? groupId = default;
				int? parameterId = default;
				int? elementIndex = default;
				int? elements = default;
				var i = 0;
				try
				{
					for (i = 0; i < preservationDataRecords.Length; i++)
					{
						var preservationRecord = preservationDataRecords[i];
						contextId = preservationRecord.ContextId;
						groupId = preservationRecord.GroupId;
						parameterId = preservationRecord.ParameterId;
						elementIndex = preservationRecord.ElementIndex;
						elements = preservationRecord.ElementCount;
						var preservationTarget = new LogicalEntityPreservationTarget(contextId, groupId, parameterId, elementIndex, elements);
						preservationSet.Add(preservationTarget);
					}
					return preservationSet;

				}
				catch (ArgumentException argumentException)
				{
					// The failing record's index and fields are logged, then the original
					// exception is rethrown with its stack intact.
					Logger.Error($"Caught an argument exception attempting to parse preservation record index {i}." + Environment.NewLine + "\t " +
					$"Context: {contextId}, Group: {groupId}, Parameter: {parameterId}, Element: {elementIndex}");
					throw;
				}
			}

			using (var DBConnection = ConnectionProvider.GetConnection())
			{
				var results = DBConnection.ExecuteQuery<PreservedParameterDataRecord>(GetQueryString(true), sourceFirmwareQueryVersion, targetFirmwareQueryVersion);

				// If the result is already an array it is reused; otherwise it is copied into one.
				var preservationDataRecords = results as PreservedParameterDataRecord[] ?? results.ToArray();
				
				if (preservationDataRecords.Any())
				{
					return GetPreservationSet(preservationDataRecords);

				}

				// When no rows match the target configuration, the query is retried without the
				// target configuration filter. An empty result there produces an empty list.
				results = DBConnection.ExecuteQuery<PreservedParameterDataRecord>(GetQueryString(false), sourceFirmwareQueryVersion, targetFirmwareQueryVersion);

				preservationDataRecords =  results.ToArray();
				
				// if we get here, we want to return an empty list
				return GetPreservationSet(preservationDataRecords);
			}
		}

		/// <summary>
		/// Provides a record to map the firmware default blobs in the database.
		/// </summary>
		private class ParameterSetData
		{
			/// <summary>
			/// Gets or sets the decompressed and serialized data. 
			/// </summary>
			/// <value>
			/// The data.
			/// </value>
			public byte[] Data { get; set; }
			/// <summary>
			/// Gets or sets a value indicating whether this parameter set is a baseline.
			/// </summary>
			/// <value>
			///   <c>true</c> if this instance is a baseline; otherwise, <c>false</c>.
			/// </value>
			public bool IsBaseline { get; set; }
		}

		/// <summary>
		/// Provides a record to map firmware default records in the database
		/// </summary>
		[Serializable]
		[ProtoContract]
		private class FirmwareDefaultSerialization
		{
			/// <summary>
			/// Gets or sets the logical parameter interface context identifier.
			/// </summary>
			/// <value>
			/// The logical parameter interface context identifier.
			/// </value>
			[ProtoMember(1)]
			public int LpiContextId { get; set; }

			/// <summary>
			/// Gets or sets the logical parameter interface parameter identifier.
			/// </summary>
			/// <value>
			/// The logical parameter interface parameter  identifier.
			/// </value>
			[ProtoMember(2)]
			public int LpiParameterId { get; set; }

			/// <summary>
			/// Gets or sets the logical parameter interface element count.
			/// </summary>
			/// <value>
			/// The logical parameter interface element count.
			/// </value>
			[ProtoMember(3)]
			public int ElementCount { get; set; }

			/// <summary>
			/// Gets or sets the data values serialized as a comma-delimited string.
			/// </summary>
			/// <value>
			/// The values as a string, delimited with commas, using the invariant culture and invariant values.
			/// </value>
			[ProtoMember(4)]
			public string Values { get; set; }

			/// <summary>
			/// Gets or sets the type of the parameter. Only a subset of types are keyed to this enumeration.
			/// </summary>
			/// <value>
			/// The type of the parameter.
			/// </value>
			[ProtoMember(5)]
			public SerializedParameterType Type { get; set; }
		}

		/// <summary>
		/// Gets the firmware default digital instrument values asynchronously.
		/// </summary>
		/// <param name="firmwareVersion">The firmware version.</param>
		/// <param name="parameterSetStyle">The parameter set style.</param>
		/// <param name="firmwareMetadata">The firmware metadata, containing the context and parameter names and definitions.</param>
		/// <param name="log">The log to write any warnings or exceptions to.</param>
		/// <returns>parameter values if they exist for a firmware variant, additional logging if something unexpected occurs, null if the set is not defined in the database</returns>
		public async Task<DigitalInstrumentValues> GetFirmwareDefaultDigitalInstrumentValuesAsync(FirmwareVersion firmwareVersion, string parameterSetStyle, ILogicalFirmwareMetadata firmwareMetadata, ICategorizedLogger log)
		{
			firmwareVersion.ThrowIfNull(nameof(firmwareVersion));
			parameterSetStyle.ThrowIfNullOrEmpty(nameof(parameterSetStyle));
			firmwareMetadata.ThrowIfNull(nameof(firmwareMetadata));
			log.ThrowIfNull(nameof(log));

			log.Info($"{nameof(GetFirmwareDefaultDigitalInstrumentValuesAsync)} called for {firmwareVersion} and {parameterSetStyle}");
			// Pre-Genesis firmware gets null rather than an exception, so callers can fall back to
			// another provider.
			if (firmwareVersion.FirmwarePlatform < FirmwarePlatformFamily.Genesis)
			{
				log.Info($"{nameof(GetFirmwareDefaultDigitalInstrumentValuesAsync)} cannot be used to get firmware defaults for pre-Genesis firmware. Use the PSM-backed {nameof(IParameterSetProvider)} instead.");
				return null;
			}

			ThrowExceptionForUnknownCodeContractVersion();

			var firmwareVersionQueryString = firmwareVersion.ToString();

			// ReSharper disable LocalizableElement
			// Query logic flow by returning:
			//	All blobs, by firmware and parameter set style, ordered by is baseline descending. In the handler, we'll get the relevant contexts and parameters, then deserialize the results
			var queryString = @"SELECT 		
				DefaultBlobs.DATA as Data,
				DefaultBlobs.IS_BASELINE as IsBaseline
			FROM DEFAULT_PARAMETER_VALUE_BLOB DefaultBlobs,
				DEFAULT_PARAMETER_VALUES_MAP MapToBlobs,
				HARDWARE_PARAMETER_SET_STYLE ParameterSetStyles,
				FIRMWARE_RELEASE FirmwareReleases
			WHERE FirmwareReleases.DISPLAY_VERSION_STRING = ?
				AND MapToBlobs.FIRMWARE_RELEASE_ID = FirmwareReleases.ID
				AND ParameterSetStyles.NAME = ?
				AND MapToBlobs.HARDWARE_PARAMETER_SET_STYLE_ID = ParameterSetStyles.ID
				AND DefaultBlobs.ID = MapToBlobs.DEFAULT_PARAMETER_VALUE_BLOB_ID
			ORDER BY DefaultBlobs.IS_BASELINE DESC";
			//each blob is de-duped, so we don't need to support the case of one firmware release that has multiple compressed blobs
			// ReSharper restore LocalizableElement

			try
			{
				using (var databaseConnection = ConnectionProvider.GetConnection())
				{
					var result = databaseConnection.ExecuteQuery<ParameterSetData>(queryString, firmwareVersionQueryString, parameterSetStyle);
					// An empty or null result means no defaults are defined for this release and
					// style, so null is returned instead of an empty set.
					if (result == null || result.Count == 0)
					{
						log.Info($"Received {result?.Count} results for the parameter set style query for {firmwareVersion} and {parameterSetStyle}. At least one blob is expected to return any defaults.");
						return null;
					}

					//assume the compression has done its job between these two
					if (result.Count > 2)
					{
						log.Warn($"Expected up to two firmware default blobs for {firmwareVersion} and {parameterSetStyle}, but received {result.Count}.");
						// For this last version, we are going to error out instead of returning partial results, because we might accidentally ship a firmware based on these old-style settings 
						throw new InvalidOperationException($"There may be something wrong with the firmware default export or query. More than 2 blobs of defaults were received for {firmwareVersion} and {parameterSetStyle}");
					}

					// Together with the count check above, this leaves two shapes: one baseline
					// alone, or one baseline plus one override.
					if (result.Count(x => x.IsBaseline) != 1)
					{
						log.Warn($"The query results for the firmware default blobs for {firmwareVersion} and {parameterSetStyle} returned results that had {result.Count(x => x.IsBaseline)} baseline sets, instead of the expected 1.");
						throw new InvalidOperationException($"The query results for the firmware default blobs for {firmwareVersion} and {parameterSetStyle} returned results that had {result.Count(x => x.IsBaseline)} baseline sets, instead of the expected 1.");
					}

					var parametersPerContextMap = new Dictionary<int, Dictionary<int, ILogicalParameter>>(firmwareMetadata.Contexts.Count);
					var contextNamesMap = new Dictionary<int, string>(firmwareMetadata.Contexts.Count);
					foreach (var context in firmwareMetadata.Contexts)
					{
						// The capacity is the total parameter count across all groups in the
						// context.
						var parametersMap = new Dictionary<int, ILogicalParameter>(context.Groups.Sum(x => x.Value.Parameters.Count));
						contextNamesMap[context.Id] = context.Name;
						foreach (var group in context.Groups)
						{
							foreach (var param in group.Value.Parameters)
							{
								// Parameter IDs must be unique across all groups of a context,
								// because Add throws on a duplicate.
								parametersMap.Add(param.Key, param.Value);
							}
						}

						parametersPerContextMap.Add(context.Id, parametersMap);
					}

					// Each blob is a protobuf-encoded sequence of FirmwareDefaultSerialization
					// records.
					var deserializer = new GpbSerializer<IEnumerable<FirmwareDefaultSerialization>>();

					var returnValues = new DigitalInstrumentValues();

					#region Sort blobs

					//no need to check that the blob exists and is baseline == true, that's a constraint. Just make sure the list order is baseines first, then overrides

					if (!result.First().IsBaseline)
					{
						log.Info($"The query results for the firmware default blobs for {firmwareVersion} and {parameterSetStyle}) were not sorted in the expected order in the query result. A developer should investigate.");

						// The ordering is stable, so the baseline moves first and any override
						// keeps its relative position.
						result = result.OrderByDescending(x => x.IsBaseline ? 1 : 0).AsCollection();
					}
					#endregion

					#region Enumerate the result sets

					//all of these can throw, but if they throw we should assume that some combination of database, firmware, android, or system state could result in a bad PSM, we don't want to ignore that
					var dateTimeConverter = new DateTimeElementDefinition(0, 0, 0, 0, false);

					foreach (var eachBlob in result)
					{
						using (var memStream = new MemoryStream(eachBlob.Data))
						{
							// The blob is read as stored, with no decompression step here.
							var bytes = await memStream.ReadAllBytesAsync().ConfigureAwait(false);//this should already be decompressed when put into the DB
							var deserializedValues = deserializer.DeserializeFromBytes(bytes).ToList();
							foreach (var perParameterValue in deserializedValues)
							{
								//look up the context and group
								if (!parametersPerContextMap.TryGetValue(perParameterValue.LpiContextId, out var contextParameterMap))
								{
									log.Error($"Could not find a definition for context ID: {perParameterValue.LpiContextId} in LPI version {firmwareMetadata.LogicalParameterInterfaceVersion}");
									throw new KeyNotFoundException($"Could not find a definition for context ID: {perParameterValue.LpiContextId} in LPI version {firmwareMetadata.LogicalParameterInterfaceVersion}");
								}

								//look up the parameter
								
								if (!contextParameterMap.TryGetValue(perParameterValue.LpiParameterId, out var currentParameter))
								{
									log.Error($"Could not find a definition for parameter ID: {perParameterValue.LpiParameterId} in context ID: {perParameterValue.LpiContextId} in LPI version {firmwareMetadata.LogicalParameterInterfaceVersion}");
									throw new KeyNotFoundException($"Could not find a definition for parameter ID: {perParameterValue.LpiParameterId} in context ID: {perParameterValue.LpiContextId} in LPI version {firmwareMetadata.LogicalParameterInterfaceVersion}");
								}

								
								var parameterIdentifier = new ParameterIdentifier(contextNamesMap[perParameterValue.LpiContextId], currentParameter.Name);

								//based on the encoding that was used during the ingest/split phase, split the DB values into tokenized strings
								var splitValues = perParameterValue.Values.Split(',').Select(x => x.Trim()).ToList();

								//based on the effective element type, try to convert / decode the string
								//when the decode isn't read as a straight cast (because of float conversions or whatever) we'll need it to be decoded with more complex logic to be converted per element
								//	and then put back into the array portions
								//	We want to avoid erring on the side of bypassing any contracts, so we can rely on the value and contract checking to make sure we're matching the parameter

								//only for overrides, save off the existing baseline DIV value(s)
								object valuesOriginalType = null;

								object valueConvertedTypeOrTypeArray;
								if (!eachBlob.IsBaseline)
								{

									//the only time the current value could be null would be if the case things messed up previously and assigned a value of null in the DIV even though they should have already established some kind of value for the parameter
									valuesOriginalType = returnValues[parameterIdentifier];

									if (valuesOriginalType == null)
									{
										log.Error($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but the baseline value was null.");
										throw new ArgumentException($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but the baseline value was null.");
									}

									//some of these techically may be valid cases:
									//	1. DivElementCount == 1 and splitValues.Count > 1. The baseline value might be a string with [] specifier or it might be a []. This would be an error.
									//	2. DivElementCount == X and splitValues.Count == 1. The baseline value might be a list with a default of repeating values in DIV. This would be an error.
									//  3. DivElementCount > 1 and splitValues.Count > 1 and DivElementCount != splitValues.Count. The baseline value might be a string, a [] or a list with repeating values

									//maybe it's better to have some local bools above with some "d'oh" like rechecking in each case, but the end result is the same, thrown exceptions that can be handled by us, if we're wrong
									if (currentParameter.ElementCount > 1)
									{
										// A multi-element baseline must be a list of exactly the
										// defined length. A non-list baseline fails this check
										// because its count is null.
										if ((valuesOriginalType as IList)?.Count != currentParameter.ElementCount)
										{
											log.Error($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but the baseline value elements didn't match the expected count of {currentParameter.ElementCount}.");
											throw new ArgumentException($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but the baseline value elements didn't match the expected count of {currentParameter.ElementCount}.");
										}
									}

									if (currentParameter.ElementCount == 1)
									{
										if (valuesOriginalType is IList div &&
											div.Count > 1)
										{
											log.Error($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but the baseline value had more than one element in the DIV when we expected a single element.");
											throw new ArgumentException($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but the baseline value had more than one element in the DIV when we expected a single element.");
										}
									}
								}

								//If the serialized values are neither a single element nor match the exact DIV size, they are a partial override. Find the indices to apply
								List<int> indicesOfElementsToSet = null;

								// Only an override with more than one token is mapped by index. A
								// single token is treated as a whole value, and a baseline always
								// is.
								if (!eachBlob.IsBaseline && splitValues.Count > 1)
								{
									//we already should have either a full value set (covered by first path) or partial value set (set bit maps and make sure they match)
									//the splitValues are going to have empty strings in them, so create a list of only the parsed indices
									indicesOfElementsToSet = Enumerable.Range(0, splitValues.Count).Where(x => !String.IsNullOrEmpty(splitValues[x])).ToList();
									//Make sure we're getting actual values - if so convert all of those to real types					
									if (indicesOfElementsToSet.Count == 0 ||
										indicesOfElementsToSet.Count > currentParameter.ElementCount)
									{
										log.Error($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but an invalid count of elements {indicesOfElementsToSet.Count} when at least 1 or {currentParameter.ElementCount} were expected.");
										throw new ArgumentException($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} had an override specified but an invalid count of elements {indicesOfElementsToSet.Count} when at least 1 or {currentParameter.ElementCount} were expected.");
									}

									// we need to do the offset when we try to set them.
								}

								valueConvertedTypeOrTypeArray = null;

								//determine the "to be converted" numeric base from the first element if there are multiple elements, or the first element if there's only one. this assumes that the serialization encodes everything in the same base and base support never changes
								//after the intentional prefixes are removed (remember, in a multi-element string we need to preserve prefixes for the case where a user wants to mimic a string)
								var baseToUse = splitValues[indicesOfElementsToSet?.First() ?? 0].StartsWith("0x",
									StringComparison.OrdinalIgnoreCase)
									? 16
									: 10;

								switch (perParameterValue.Type)
								{
									case SerializedParameterType.Boolean:
									case SerializedParameterType.BooleanList:
										valueConvertedTypeOrTypeArray = ConvertAndPossiblyConvertToList(x => bool.Parse(x));
										break;
									case SerializedParameterType.EnumerationOrStringCharacters:
										if (currentParameter.DecodedType == ParameterType.Utf8)
										{
											valueConvertedTypeOrTypeArray = ConvertAndPossiblyConvertToList(x => x);
										}
										else
										{//it's an enumeration
											if (!eachBlob.IsBaseline)
											{
												// An enumeration override has to supply every
												// element. A single-token override leaves the index
												// list null, so it fails this check too.
												if (indicesOfElementsToSet?.Count != currentParameter.ElementCount)
												{
													//returns that include a list
													log.Warn($"{firmwareVersion} and {parameterSetStyle} had an override for string parameter {parameterIdentifier} that overrode specific elements of a string. A developer should check this case and remove this throw after clearing it.");
													throw new InvalidOperationException($"{firmwareVersion} and {parameterSetStyle} had an override for string parameter {parameterIdentifier} that overrode specific elements of a string. A developer should check this case and remove this throw after clearing it.");
												}
											}

											var asASCIIArray = new List<byte>(splitValues.Count);

											//this is annoying. the "ingest" code didn't just append 16-bit numbers because it wants to have a chance to preserve extended ASCII. The ingest decided to re-split all of the tokens to be effectively [] anyway
											for (int i = 0; i < splitValues.Count; i++)
											{
												//if a parameter contained a \ characters, it was encoded
												//"The ingest code creates a list and splats the characters into their own block, using \x to denote each byte in base 16."
												if (splitValues[i].StartsWith("\\", StringComparison.OrdinalIgnoreCase))
												{
													// Escaped tokens carry a two-character prefix before
													// the hex byte, so "\x41" yields the byte 0x41.
													var splitValue = splitValues[i].Substring(2);
													//ignore a error where the ingest code used UTF16, because we're only guaranteed to support extended ASCII and our characters are only 8 bit values, anyway
													asASCIIArray.Add(byte.Parse(splitValue,
														NumberStyles.HexNumber,
														CultureInfo.InvariantCulture));
												}
												else
												{
													//well, we're not sure how it could if the ingest code isn't allowing unicode, but we'll assume those elements would be stored at least as UTF-8 or 16 somehow.
													if (Encoding.UTF8.GetBytes(splitValues[i]).Length > 1)
													{
														throw new ArgumentException($"Unexpected deserialized string portion starting at element {i} of parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle}");
													}

													asASCIIArray.Add(Encoding.UTF8.GetBytes(splitValues[i])[0]);
												}
											}
											//maybe a limitation of the melverex ingest logic, maybe not.
											valueConvertedTypeOrTypeArray = Encoding.UTF8.GetString(asASCIIArray.ToArray())
														.TrimEnd('\0');
										}

										break;
									case SerializedParameterType.EnumerationList:
										//Tip: This is the json empty list "[]" serializer
										if (currentParameter.DecodedType == ParameterType.Utf8)
										{
											valueConvertedTypeOrTypeArray = ConvertAndPossiblyConvertToList(x => x);
										}
										else
										{
											//we think we probably won't end up using them since it's all converted into the string format, so throw 
											//adding support for this seems a little silly because we "have" to decode to entry values and then back to type IDs, and we can't guarantee that the raw string could always be converted on the other side of the export
											throw new ArgumentException($"Unexpected encoding of type {perParameterValue.Type} for parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle}");
										}
										break;
									case SerializedParameterType.Int:
									case SerializedParameterType.Byte:
									case SerializedParameterType.IntList:
									case SerializedParameterType.ByteList:
										valueConvertedTypeOrTypeArray = ConvertAndPossiblyConvertToList(x => Convert.ToInt32(x, baseToUse));
										break;
									case SerializedParameterType.Double:
									case SerializedParameterType.DoubleList:
										//we could maybe verify that the parameter that is being decoded is a Q16.16, but that doesn't mean it's accurate to use the PSM

										var divisor = 1 << currentParameter.Properties.FractionalBitCount.Value;

										valueConvertedTypeOrTypeArray = ConvertAndPossiblyConvertToList(x => Convert.ToInt32(x, baseToUse) / (double)divisor);
										break;
									case SerializedParameterType.DateTimeOffset:
									case SerializedParameterType.DateTimeOffsetList:
										valueConvertedTypeOrTypeArray = ConvertAndPossiblyConvertToList(x => dateTimeConverter.Cast(Convert.ToUInt32(x, baseToUse)));
										break;
									default:
										throw new ArgumentException($"The firmware default serialization for parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} used type {perParameterValue.Type} which is not supported.");
								}

								#region Value insert / merge

								//insert values into DIV - if we have no index offset, overwrite the parameters, if there is an index offset, map the parsed elements into the valid offsets
								//For the tests we're using float lists that aren't consistent with the actual parameter specification for the value decode to set up the test case
								//	Maybe option 1 would be to make sure the test data represents the actual decoding operation better, copying the contexts and groups per test context (inefficient)
								//	or we could get more extreme and make the IDs that aren't specified for specific entries in the JSON optional (they have to be there, for now to not have to go modify existing test files)

								//if the update is replacing all elements, just set them.
								//if only a subset of the elements are set, merge the parsed values into the baseline values
								if (indicesOfElementsToSet == null)
								{
									// A full replacement must decode to exactly the defined
									// element count. A scalar result has no list count and passes.
									if (((valueConvertedTypeOrTypeArray as IList)?.Count ?? currentParameter.ElementCount) !=
										currentParameter.ElementCount)
									{
										log.Error($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} included {(valueConvertedTypeOrTypeArray as IList).Count} decoded elements but the parameter definition is {currentParameter.ElementCount} elements.");
										throw new ArgumentException($"The parameter {parameterIdentifier} for {firmwareVersion} and {parameterSetStyle} included {(valueConvertedTypeOrTypeArray as IList).Count} decoded elements but the parameter definition is {currentParameter.ElementCount} elements.");
									}

									returnValues[parameterIdentifier] = valueConvertedTypeOrTypeArray;
								}
								else if (indicesOfElementsToSet.Count == currentParameter.ElementCount)
								{
									returnValues[parameterIdentifier] = valueConvertedTypeOrTypeArray;
								}
								else
								{
									var dest = valueConvertedTypeOrTypeArray as IList;

									// For a one-element parameter the decoded value is stored as a
									// scalar, not a list.
									if (currentParameter.ElementCount == 1)
									{
										returnValues[parameterIdentifier] = dest[0];
										continue;
									}

									// Only the listed elements are written into the baseline list.
									// All other elements keep their baseline values.
									var valuesList = valuesOriginalType as System.Collections.IList;
									for (int i = 0; i < dest.Count; i++)
									{
										valuesList[indicesOfElementsToSet[i]] = dest[i];
									}

									returnValues[parameterIdentifier] = valuesList;
								}
								#endregion

								// This converts the set tokens to T. A lone token becomes a scalar
								// or, for multi-element parameters, a list repeating it; otherwise
								// the result is a list of the set tokens in order.
								object ConvertAndPossiblyConvertToList<T>(Func<string, T> converter)
								{
									T convertedFirstOrOnlyValue = converter(splitValues[indicesOfElementsToSet?.First() ?? 0]);

									if (splitValues.Count == 1)
									{
										//if this is the first sample, it's fine as it is. Otherwise, it's hard to know how we're going to replace the baseline value consistently downstream, so just pad the other values out
										if (currentParameter.ElementCount > 1)
										{
											// A single value fills every element. For example, "3"
											// on a four-element parameter becomes [3, 3, 3, 3].
											return Enumerable.Repeat(convertedFirstOrOnlyValue, currentParameter.ElementCount).ToList();
										}
										else
										{
											return convertedFirstOrOnlyValue;
										}
									}

									var all = new List<T>(splitValues.Count) { convertedFirstOrOnlyValue };
									if (indicesOfElementsToSet != null)
									{
										// The first set index was already converted above, so it
										// is skipped here to avoid adding it twice.
										all.AddRange(indicesOfElementsToSet.QuickSkip(1).Select(x => converter(splitValues[x])));
									}
									else
									{
										all.AddRange(splitValues.QuickSkip(1).Select(x => converter(x)));
									}

									return all;
								}
							}
						}
					}

					#endregion
					return returnValues;
				}
			}
			catch (Exception e)
			{
				// Failures are logged with the firmware and style, then rethrown unchanged.
				log.Error($"Caught {e.Message} for firmware version {firmwareVersion}, parameter set style {parameterSetStyle}", e);
				throw;
			}
		}

		/// <summary>
		/// Checks the database to ensure it supports the <see cref="CurrentSupportedVersion"/> that this provider was generated from, to prevent issues when comparing
		/// update metadata between two non-interoperable versions
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// Could not read the CODE_CONTRACT_MAJOR_VERSION of SQLite database
		/// or
		/// Unsupported CODE_CONTRACT_MAJOR_VERSION of SQLite database {version}, expected at most {CurrentSupportedVersion.Major}. Please update PRINOZO
		/// or
		/// Unsupported CODE_CONTRACT_MAJOR_VERSION, CODE_CONTRACT_MINOR_VERSION of SQLite database {version}, expected at least {CurrentSupportedVersion}. Please update the Melverex export this version of PRINOZO is pinned against.
		/// </exception>
		private void ThrowExceptionForUnknownCodeContractVersion()
		{
			// ReSharper disable LocalizableElement
			var queryString = @"SELECT
					EV.CODE_CONTRACT_MAJOR_VERSION AS MajorVersion,
					EV.CODE_CONTRACT_MINOR_VERSION AS MinorVersion
					FROM EXPORT_VERSION EV";
			// ReSharper restore LocalizableElement

			using (var DBConnection = ConnectionProvider.GetConnection())
			{
				// The export must contain exactly one version row. None or several are both
				// rejected.
				var queryResults = DBConnection.ExecuteQuery<FirmwareUpdateExportCodeContractVersion>(queryString)?.AsList();
				if (queryResults?.Count != 1)
				{
					throw new InvalidOperationException("Could not read the CODE_CONTRACT_MAJOR_VERSION of SQLite database " + ConnectionProvider.Path + ".");
				}

				// A newer major contract is refused because this code may not understand its
				// schema.
				if (queryResults[0].MajorVersion > CurrentSupportedVersion.Major)
				{
					throw new InvalidOperationException($"Unsupported CODE_CONTRACT_MAJOR_VERSION of SQLite database {ConnectionProvider.Path}, expected at most {CurrentSupportedVersion.Major}. Please update PRINOZO.");
				}

				// Any contract ordered below 3.2 is refused as too old for the queries in this
				// class.
				if (queryResults[0].CompareTo(CurrentSupportedVersion) < 0)
				{
					throw new InvalidOperationException($"Unsupported CODE_CONTRACT_MAJOR_VERSION, CODE_CONTRACT_MINOR_VERSION of SQLite database {ConnectionProvider.Path}, expected at least {CurrentSupportedVersion}. Please update the Melverex export this version of PRINOZO is pinned against.");
				}
			}
		}
	}
}
