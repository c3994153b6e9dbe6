/*
 * Reads hearing-aid parameter sets from a SQLite export database and turns them into anchored
 * instrument element values. Each public method picks an ordered list of use types and passes it
 * to GetParameterValues. That builds one SQL query per use type, caches whole result sets per
 * configuration and firmware version, and hands the rows to ProcessParametersFromPsm. The rows are
 * regrouped by name and preset, and names stored encrypted and Base64-encoded are decrypted. For
 * each channel the value from the earliest use type in the list wins, and the result is converted
 * by the injected parameter converter. The cipher for names depends on the export version, read
 * once and kept in a static field.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Provider to access parameter set data from SQLite.
	/// </summary>
	internal class ParameterSetDataSubProviderPrePiccolo : SQLiteDataProviderBase, IParameterSetProvider
	{
		#region Fields

		/// <summary>
		/// Supplies the supported preset indices for a firmware version and performs the final
		/// conversion of decrypted block data.
		/// </summary>
		private readonly PRINOZO.TeldeLia.Parameters.Conversion.IParameterConverter _parameterConverter;

		[NeedsDependency]
		private readonly IParameterSetSQLiteConnectionProvider _connectionProvider;

		[NeedsDependency]
		private readonly IApplicationCache _applicationCache;

		/// <summary>
		/// Static, so the first answer computed by any instance is reused by every instance for the
		/// life of the process.
		/// </summary>
		private static bool? _isStronglyEncrypted;

		#endregion

		#region Properties

		protected override ISQLiteConnectionProvider ConnectionProvider => _connectionProvider;

		/// <summary>
		/// Lazily reads the export version on first access and stores whether names use the strong
		/// cipher; later reads return the stored flag without querying.
		/// </summary>
		private bool IsPsmStronglyEncrypted
		{
			get
			{
				bool? isStronglyEncrypted = _isStronglyEncrypted;
				if (!isStronglyEncrypted.HasValue)
				{
					// Assigns the cache and the local in one step so the first call returns the
					// freshly computed value.
					bool? status = _isStronglyEncrypted = GetParameterNamesAreStronglyEncryptedStatus();
					return status.Value;
				}

				return isStronglyEncrypted.GetValueOrDefault();
			}
		}

		#endregion

		#region Constants

		/// <summary>
		/// First PSM export version whose parameter names use the quick cipher.
		/// </summary>
		private const int FirstPsmVersionUsingQuickEncryption = 6200;

		/// <summary>
		/// Password used for the strongly encrypted parameter names.
		/// </summary>
		private const string PsmPassword = "<PSM_PASSWORD>";

		/// <summary>
		/// Values for database table ParameterElement.ParameterSetUseType.
		/// </summary>
		private enum ParameterSetUseTypePrePiccolo
		{
			/// <summary>Unknown</summary>
			Unknown = 0,
			/// <summary>Instrument creation</summary>
			InstrumentCreation = 1,
			/// <summary>Instrument branding</summary>
			InstrumentBranding = 2,
			/// <summary>Instrument best fit</summary>
			InstrumentBestFit = 3,
			/// <summary>Instrument full-on gain setting</summary>
			InstrumentFullOnGain = 4,
			/// <summary>Instrument ship settings</summary>
			InstrumentShipSettings = 5
		}

		/// <summary>
		/// Format of the query to get the audiology parameter data.
		/// </summary>
		private const string GetAudiologyParametersQueryFormat = @"SELECT
					PI.ID AS Id,
					PI.NAME AS Name,
					M.NAME AS MemoryBlock,
					CHANNEL AS Channel,
					REALVALUE AS RealValue,
					PVE.SOFTWAREUSECASEID AS UseCaseId
				FROM INSTRUMENTGROUPMAP IGM
				JOIN PARAMETERVALUE PVE ON PVE.AUDIOLOGYINSTRUMENTGROUPID = IGM.AUDIOLOGYINSTRUMENTGROUPID
				JOIN PARAMETERIDENTIFER PI ON PVE.PARAMETERIDENTIFIER = PI.ID
				JOIN MEMORY M ON PVE.MEMORY = M.ID
				JOIN FIRMWARECONFIGURATION START_FW ON PVE.MINFIRMWAREID = START_FW.ID
				JOIN FIRMWARECONFIGURATION END_FW ON PVE.MAXFIRMWAREID = END_FW.ID
				WHERE IGM.AUDIOLOGYINSTRUMENTID IN (
					SELECT I.INSTRUMENTID
						FROM INSTRUMENT I
						WHERE I.PRODUCTFAMILYID = {0}
							AND I.STYLEID = {1}
							AND I.PEAKOUTPUT = {2}
							AND I.GAIN = {3}
							AND I.CIRCUITFEATUREPACKAGEID = {4}
				)
				AND START_FW.SORTABLEDISPLAY <= '{5}'
				AND END_FW.SORTABLEDISPLAY >= '{5}'
				AND PVE.SOFTWAREUSECASEID IN ({6})";

		/// <summary>
		/// Appended to the main query to narrow it to a set of encrypted parameter names within one
		/// memory block.
		/// </summary>
		private const string GetSpecificAudiologyParametersQueryFormatSuffix =
			"AND (PI.NAME IN ({0}) AND M.NAME = '{1}')";

		private const string GetPsmExportVersionQuery = "SELECT [Version] FROM [ExportVersion]";

		#endregion

		#region Constructor

		public ParameterSetDataSubProviderPrePiccolo(
			PRINOZO.TeldeLia.Parameters.Conversion.IParameterConverter parameterConverter)
		{
			// Rejects a null converter at construction, so every later use can assume it is
			// present.
			_parameterConverter = parameterConverter.ThrowIfNull(nameof(parameterConverter));
		}

		#endregion

		#region IParameterSetProvider

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetFactorySettingParameterValues(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			int manufacturingVariationPackageId)
		{
			// Creation values take priority; branding only fills channels that creation does not
			// supply.
			ParameterSetUseTypePrePiccolo[] orderedParameterSetUseTypes =
			{
				ParameterSetUseTypePrePiccolo.InstrumentCreation,
				ParameterSetUseTypePrePiccolo.InstrumentBranding
			};
			return GetParameterValues(hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetManufacturingTestParameterValues(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			int manufacturingVariationPackageId)
		{
			// Only the branding use type is read here.
			ParameterSetUseTypePrePiccolo[] orderedParameterSetUseTypes =
			{
				ParameterSetUseTypePrePiccolo.InstrumentBranding
			};
			return GetParameterValues(hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetWriteableFogFittingTestParameterValues(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			int manufacturingVariationPackageId)
		{
			ParameterSetUseTypePrePiccolo[] orderedParameterSetUseTypes =
			{
				ParameterSetUseTypePrePiccolo.InstrumentFullOnGain
			};
			return GetParameterValues(hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetAllWriteableFittingTestParameterValues(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			int manufacturingVariationPackageId)
		{
			// Delegates to the full-on-gain variant, so both methods return the same values.
			return GetWriteableFogFittingTestParameterValues(hearingAidConfiguration, firmwareConfigurationVersion,
				manufacturingVariationPackageId);
		}

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetBestFitParameterValues(IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			ParameterSetUseTypePrePiccolo[] orderedParameterSetUseTypes =
			{
				ParameterSetUseTypePrePiccolo.InstrumentBestFit
			};
			return GetParameterValues(hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetShippingParameterValues(IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			// Priority order for shipping: ship settings first, then creation, then branding for
			// channels neither provides.
			ParameterSetUseTypePrePiccolo[] orderedParameterSetUseTypes =
			{
				ParameterSetUseTypePrePiccolo.InstrumentShipSettings,
				ParameterSetUseTypePrePiccolo.InstrumentCreation,
				ParameterSetUseTypePrePiccolo.InstrumentBranding
			};
			return GetParameterValues(hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetFirmwareUpdateDefaultParameterValues(
			IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion,
			int manufacturingVariationPackageId)
		{
			// Best fit wins over ship settings, which wins over branding.
			ParameterSetUseTypePrePiccolo[] orderedParameterSetUseTypes =
			{
				ParameterSetUseTypePrePiccolo.InstrumentBestFit,
				ParameterSetUseTypePrePiccolo.InstrumentShipSettings,
				ParameterSetUseTypePrePiccolo.InstrumentBranding
			};
			return GetParameterValues(hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <inheritdoc/>
		public IAnchoredInstrumentElementValues GetMatrixDefiningParameterValues(
			ISet<ParameterIdentifier> desiredParameters, IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			// Uses the filtered overload, so only the requested parameters are returned.
			ParameterSetUseTypePrePiccolo[] orderedParameterSetUseTypes =
			{
				ParameterSetUseTypePrePiccolo.InstrumentCreation
			};
			return GetParameterValues(desiredParameters, hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <inheritdoc/>
		public (int Major, int Minor) GetParameterSetVersion(int hearingAidConfigurationId,
			FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			// The minor part is always 0; the major part is the single value in the export version
			// table.
			int stableVersion;
			int tempVersion = 0;

			// Stable PSM export database
			const string stableQuery = @"SELECT VERSION
									FROM EXPORTVERSION";
			stableVersion = ExecuteScalar<int>(stableQuery);

			return (stableVersion, tempVersion);
		}

		#endregion

		#region Private helper routines

		#region GetParameterValues variations

		/// <summary>
		/// Returns only the desired parameters. When they all share one preset, it runs a narrow
		/// uncached query per use type. Otherwise it takes the full cached set and filters it by
		/// key.
		/// </summary>
		private IAnchoredInstrumentElementValues GetParameterValues(
			ISet<ParameterIdentifier> desiredParameters, IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			IReadOnlyCollection<ParameterSetUseTypePrePiccolo> orderedParameterSetUseTypes)
		{
			// An empty set is rejected, so the distinct preset list below always has at least one
			// entry.
			desiredParameters.ThrowIfNullOrEmpty(nameof(desiredParameters));

			if (orderedParameterSetUseTypes.Count == 0)
			{
				throw new ArgumentException("At least one parameter use type is required.",
					nameof(orderedParameterSetUseTypes));
			}

			// Distinct presets decide the path: a single non-null preset allows filtering in SQL
			// by memory block; mixed presets or a null preset fall back to the full set.
			int?[] presetIndexes = desiredParameters.Select(p => p.Preset).Distinct()
				.ToArray();

			IAnchoredInstrumentElementValues parameterValues;
			if (presetIndexes.Length == 1 && presetIndexes[0] != null)
			{
				var allAudiologyParameters = new List<AudiologyParameter>();
				foreach (ParameterSetUseTypePrePiccolo audiologyUseType in orderedParameterSetUseTypes)
				{
					// Preset indexes are zero-based but block names are one-based, e.g. preset 0
					// gives "EEPROM_Memory1".
					int presetIndex = presetIndexes[0].Value + 1;
					string memoryBlockName = "EEPROM_Memory" + presetIndex;
					// Names in the table are stored encrypted and Base64-encoded, so the desired
					// names are encrypted the same way before being placed in the IN list.
					string query = CreateSpecificAudiologyParametersQuery(
						hearingAidConfiguration.LegacyProductFamilyId,
						(int) hearingAidConfiguration.Style,
						hearingAidConfiguration.Matrix.Output,
						hearingAidConfiguration.Matrix.Gain,
						hearingAidConfiguration.LegacyCircuitFeaturePackageId,
						firmwareConfigurationVersion,
						audiologyUseType,
						desiredParameters.Select(p => EncryptParameterName(p.Name, IsPsmStronglyEncrypted)),
						memoryBlockName);

					try
					{
						// Rows from all use types are collected into one list; priority between
						// them is applied later by ProcessParametersFromPsm using the same ordered
						// list.
						allAudiologyParameters.AddRange(ExecuteQuery<AudiologyParameter>(query));
					}
					catch (Exception ex)
					{
						// Wraps any query failure with the use type and configuration so the
						// failing step can be identified.
						throw new DataException(FormattableString.Invariant($"Error in PSM query of {audiologyUseType} for hearing aid configuration:{Environment.NewLine}{hearingAidConfiguration}"), ex);
					}
				}

				return ProcessParametersFromPsm(allAudiologyParameters, orderedParameterSetUseTypes,
					firmwareConfigurationVersion);
			}

			// Fallback path: fetch all parameters for the use types and keep only entries whose
			// key is in the desired set.
			parameterValues = GetParameterValuesInternal(hearingAidConfiguration, firmwareConfigurationVersion,
				orderedParameterSetUseTypes);

			var results = new AnchoredInstrumentElementValues();
			results.AnchoredInstrumentValues.AddRange(new AnchoredInstrumentValues(
				parameterValues.AnchoredInstrumentValues.Where(kvp =>
					desiredParameters.Contains(kvp.Key))));
			return results;
		}

		/// <summary>
		/// Thin wrapper that keeps the public methods independent of the caching routine.
		/// </summary>
		private IAnchoredInstrumentElementValues GetParameterValues(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			IReadOnlyCollection<ParameterSetUseTypePrePiccolo> orderedParameterSetUseTypes)
		{
			return GetParameterValuesInternal(hearingAidConfiguration,
				firmwareConfigurationVersion,
				orderedParameterSetUseTypes);
		}

		/// <summary>
		/// Retrieves parameter data from the database and performs the caching.
		/// </summary>
		/// <param name="hearingAidConfiguration"><see cref="IHearingAidConfiguration"/>.</param>
		/// <param name="firmwareConfigurationVersion">The <see cref="FirmwareConfigurationVersion"/>
		/// needed to get the values from the audiology file.</param>
		/// <param name="orderedParameterSetUseTypes">Ordered list of parameter use types to be extracted from
		/// the database. The routine will take the value from the first use type encountered in the list for
		/// the given parameter.
		/// </param>
		/// <returns>The parameter values.</returns>
		private IAnchoredInstrumentElementValues GetParameterValuesInternal(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			IReadOnlyCollection<ParameterSetUseTypePrePiccolo> orderedParameterSetUseTypes)
		{
			// Guards the caching path as well, so an empty list never produces an empty cache name
			// or a query loop with no queries.
			if (orderedParameterSetUseTypes.Count == 0)
			{
				throw new ArgumentException("At least one parameter use type is required.",
					nameof(orderedParameterSetUseTypes));
			}

			// Get the cached results, or query the database and cache the results.
			string cacheName = FormattableString.Invariant($"PSM-PrePicc-{String.Join(",", orderedParameterSetUseTypes)}");
			// One cache per ordered use type list; the order is part of the name, e.g.
			// "PSM-PrePicc-InstrumentCreation,InstrumentBranding", so the same types in a
			// different order get a separate cache. Each cache holds up to two configuration and
			// firmware pairs.
			IConcurrentCache<Tuple<IHearingAidConfiguration, FirmwareConfigurationVersion>, IAnchoredInstrumentElementValues> upspAndParameterPaths =
				_applicationCache.GetCache<Tuple<IHearingAidConfiguration, FirmwareConfigurationVersion>, IAnchoredInstrumentElementValues>(cacheName,
					capacity: 2);
			try
			{
				// The factory runs only when the pair is not already cached; its result is stored
				// and returned.
				return upspAndParameterPaths.AddOrGetExisting(Tuple.Create(hearingAidConfiguration, firmwareConfigurationVersion),
					() => GetParameterValuesPrivate(orderedParameterSetUseTypes,
						hearingAidConfiguration, firmwareConfigurationVersion));
			}
			catch (Exception ex)
			{
				// Failures from the query or processing, including the empty-result DataException,
				// are rewrapped with the configuration text.
				throw new DataException(FormattableString.Invariant($"Error in PSM query for hearing aid configuration:{Environment.NewLine}{hearingAidConfiguration}"),
					ex);
			}
		}

		/// <summary>
		/// Runs one full query per use type, merges the rows, and processes them; this is the
		/// factory behind the cache.
		/// </summary>
		private IAnchoredInstrumentElementValues GetParameterValuesPrivate(
			IReadOnlyCollection<ParameterSetUseTypePrePiccolo>
				useTypes,
			IHearingAidConfiguration instrumentConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			// For this product profile, a fixed ITE configuration with set product family, circuit
			// package and matrix values is queried instead. Fields not used by the query are
			// copied from the caller's configuration.
			if (instrumentConfiguration.ProductProfile == "GallaVik 2.4")
			{
				if (instrumentConfiguration.Style == Style.ITE)
				{
					instrumentConfiguration = new HearingAidConfiguration(
						hearingAidConfigurationId: 21001,
						crosDeviceType: instrumentConfiguration.CrosDeviceType,
						side: Side.Right,
						hardwareParameterSetStyle: instrumentConfiguration.HardwareParameterSetStyle,
						productProfile: "Turkey Plus",
						tier: Tier.Flagship,
						style: Style.ITE,
						matrix: new Matrix(115, 50),
						matrixPowerLevel: "M",
						legacyDesignGroupId: instrumentConfiguration.LegacyDesignGroupId,
						connectivityCapabilities: instrumentConfiguration.ConnectivityCapabilities,
						isRechargeable: instrumentConfiguration.IsRechargeable,
						legacyProductFamilyId: 1140,
						legacyCircuitFeaturePackageId: 2401,
						circuitConfiguration: instrumentConfiguration.CircuitConfiguration,
						allowedRicReceiverTypes: instrumentConfiguration.AllowedRicReceiverTypes,
						programReleased: instrumentConfiguration.ProgramReleased,
						tierSortOrder: instrumentConfiguration.TierSortOrder,
						isHearingProtection: instrumentConfiguration.IsHearingProtection);
				}
				else
				{
					// Any other style of this profile throws, so callers get no values for it.
					throw new NotImplementedException(
						"Someone needs to edit this code to handle a GallaVik which is not an ITE.");
				}
			}

			var audiologyParameters = new List<AudiologyParameter>();
			foreach (ParameterSetUseTypePrePiccolo audiologyUseType in useTypes)
			{
				// Each query is filtered by product family, style, matrix output and gain, circuit
				// package, firmware range and the single use type.
				var query = CreateAudiologyParametersQuery(instrumentConfiguration.LegacyProductFamilyId,
					(int) instrumentConfiguration.Style,
					instrumentConfiguration.Matrix.Output,
					instrumentConfiguration.Matrix.Gain,
					instrumentConfiguration.LegacyCircuitFeaturePackageId,
					firmwareConfigurationVersion,
					audiologyUseType);
				audiologyParameters.AddRange(ExecuteQuery<AudiologyParameter>(query));
			}
			return ProcessParametersFromPsm(audiologyParameters, useTypes, firmwareConfigurationVersion);
		}

		/// <summary>
		/// Shared by both fetch paths. It validates the rows, groups them by name, applies use type
		/// priority per channel in parallel, then passes block-keyed data to the converter.
		/// </summary>
		private IAnchoredInstrumentElementValues ProcessParametersFromPsm(
			ICollection<AudiologyParameter> audiologyParameters,
			IReadOnlyCollection<ParameterSetUseTypePrePiccolo> useTypes,
			FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			// An empty result is an error rather than an empty set, naming the firmware version
			// and use types in the message.
			if (audiologyParameters.Count == 0)
			{
				string useTypeList = string.Join(", ", useTypes);
				throw new DataException(FormattableString.Invariant($"PSM query for firmware configuration version {firmwareConfigurationVersion} and use type(s) '{useTypeList}' returned no parameters."));
			}

			IReadOnlyList<int> presetIndicies = _parameterConverter.GetSupportedPresetIndices(firmwareConfigurationVersion);
			IDictionary<string, IList<AudiologyParameter>> audiologyParametersByName =
				GroupParametersByName(audiologyParameters, presetIndicies);

			// Both maps are keyed by memory block and filled concurrently; the capacity is the row
			// count, an upper bound on the number of blocks.
			var decryptedParametersByBlock =
				new ConcurrentDictionary<string, IEnumerable<KeyValuePair<string, object>>>(
					ConcurrentDictionaryExtensions
						.DefaultConcurrencyLevel, audiologyParameters.Count);
			var decryptedPartialParametersByBlock = new ConcurrentDictionary<string,
				IEnumerable<KeyValuePair<string, IDictionary<int, object>>>>(
				ConcurrentDictionaryExtensions
					.DefaultConcurrencyLevel, audiologyParameters.Count);

			// Each name group is processed independently, so groups run in parallel and meet only
			// in the concurrent dictionaries.
			Parallel.ForEach(audiologyParametersByName, kvp =>
			{
				PrioritizeUseTypeParameters(kvp.Value, decryptedParametersByBlock,
					decryptedPartialParametersByBlock,
					useTypes, IsPsmStronglyEncrypted);
			});

			return _parameterConverter.ConvertFirmwareParametersToAnchoredInstrumentElementValues(
				decryptedParametersByBlock, decryptedPartialParametersByBlock, firmwareConfigurationVersion);
		}

		#endregion

		#endregion PrivateMethods

		#region Parameter decryption

		/// <summary>
		/// Versions below the quick cipher threshold use strong encryption, e.g. "6100" gives true
		/// and "6200" gives false. A missing version row throws rather than guessing the cipher.
		/// </summary>
		private bool GetParameterNamesAreStronglyEncryptedStatus()
		{
			string version = ExecuteScalar<string>(GetPsmExportVersionQuery);
			if (version == null)
			{
				throw new DataException("Cannot get version information from PSM Export database.");
			}

			return Convert.ToInt32(version, CultureInfo.InvariantCulture) < FirstPsmVersionUsingQuickEncryption;
		}

		/// <summary>
		/// Handles the rows for one grouped name. For each memory block it keeps one value per
		/// channel from the highest priority use type, then records either a full or a partial
		/// channel set.
		/// </summary>
		private static void PrioritizeUseTypeParameters(IList<AudiologyParameter> parameters,
			ConcurrentDictionary<string, IEnumerable<KeyValuePair<string, object>>> parametersByBlock,
			ConcurrentDictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object>>>> partialParametersByBlock,
			IReadOnlyCollection<ParameterSetUseTypePrePiccolo> useTypes,
			bool parameterNamesAreStronglyEncrypted)
		{
			// Each group has a single parameter, but multiple channels.
			var groupBy = parameters.GroupBy(param => param.MemoryBlock);
			// The position of each use type in the ordered list is its priority; a lower position
			// sorts first.
			List<int> orderedUseTypeIndexes = useTypes.Select(ut => (int) ut).AsList();

			string parameterName = null;
			foreach (var parameterGroup in groupBy)
			{
				var memoryBlock = parameterGroup.Key;
				// Sorting by channel and then by priority puts the preferred row first for each
				// channel; the partial check then keeps only that first row.
				var channelValues =
					parameterGroup.OrderBy(ap => ap.Channel)
						.ThenBy(ap => orderedUseTypeIndexes.IndexOf(ap.UseCaseId))
						.AsArray();
				// The name is decrypted once, from the first group, and reused for the other
				// blocks of this call.
				if (parameterName == null)
				{
					parameterName = GetParameterName(parameterNamesAreStronglyEncrypted, channelValues);
				}

				var parameterChannelValues = new List<double>();
				var parameterChannelIndexes = new List<int>();
				bool parameterIsPartial =
					IsPartialParameterAndFillDataAndChannelIndexes(channelValues, parameterChannelIndexes,
						parameterChannelValues);
				// Partial parameters keep explicit channel numbers so the converter knows which
				// channels the values belong to.
				if (parameterIsPartial)
				{
					var parameterChannelsAndValues = new Dictionary<int, object>();
					for (int j = 0; j < parameterChannelIndexes.Count; j++)
					{
						parameterChannelsAndValues.Add(parameterChannelIndexes[j], parameterChannelValues[j]);
					}

					var partialParameter =
						new KeyValuePair<string, IDictionary<int, object>>(parameterName,
							parameterChannelsAndValues);
					// The add factory always creates a ConcurrentBag, so the cast in the update
					// branch holds. The bag lets parallel groups add to the same block safely.
					partialParametersByBlock.AddOrUpdate(memoryBlock,
						block => new ConcurrentBag<KeyValuePair<string, IDictionary<int, object>>> {partialParameter},
						(block, list) =>
						{
							((ConcurrentBag<KeyValuePair<string, IDictionary<int, object>>>) list).Add(partialParameter);
							return list;
						});
				}
				else
				{
					// A single channel is stored as a bare double; several contiguous channels
					// from 0 are stored as a double array in channel order.
					var parameter = parameterChannelIndexes.Count == 1
						? new KeyValuePair<string, object>(parameterName,
							parameterChannelValues[0])
						: new KeyValuePair<string, object>(parameterName, parameterChannelValues.AsArray());
					parametersByBlock.AddOrUpdate(memoryBlock,
						block => new ConcurrentBag<KeyValuePair<string, object>> {parameter},
						(block, list) =>
						{
							((ConcurrentBag<KeyValuePair<string, object>>) list).Add(parameter);
							return list;
						});
				}
			}
		}

		/// <summary>
		/// Walks rows already sorted by channel, keeps the first row for each distinct channel and
		/// fills both lists in step. Returns true unless channels run 0, 1, 2, … without gaps. For
		/// example 0,1,2 is full, 1,2 is partial because it does not start at 0, and 0,2 is partial
		/// because of the gap.
		/// </summary>
		private static bool IsPartialParameterAndFillDataAndChannelIndexes(AudiologyParameter[] channelValues,
			List<int> channelIndexes, List<double> parameterValues)
		{
			bool isPartial = false;
			// Int32.MinValue marks that no channel has been seen yet.
			int lastChannel = Int32.MinValue;
			foreach (AudiologyParameter parameter in channelValues)
			{
				// Repeated rows for a channel are skipped, so the first row, which has the highest
				// priority after sorting, supplies the value.
				if (lastChannel != parameter.Channel)
				{
					if (lastChannel == Int32.MinValue && parameter.Channel != 0)
					{
						isPartial = true;
					}

					if (lastChannel != Int32.MinValue && parameter.Channel != lastChannel + 1)
					{
						isPartial = true;
					}

					parameterValues.Add(parameter.RealValue);
					channelIndexes.Add(parameter.Channel);
					lastChannel = parameter.Channel;
				}
			}

			return isPartial;
		}

		/// <summary>
		/// Decodes the Base64 name of the first row and decrypts it with the cipher chosen by the
		/// export version. All rows in a group share the name, so the first row is enough.
		/// </summary>
		private static string GetParameterName(bool parameterNamesAreStronglyEncrypted, AudiologyParameter[] channelValues)
		{
			string parameterName;
			var byteEncryptedParameter = Convert.FromBase64String(channelValues[0].Name);
			if (parameterNamesAreStronglyEncrypted)
			{
				parameterName = Encoding.UTF8.GetString(DataEncryptor.Decrypt(byteEncryptedParameter, PsmPassword));
			}
			else
			{
				parameterName = QuickCipher.Common.Decrypt(byteEncryptedParameter);
			}
			return parameterName;
		}

		/// <summary>
		/// Encrypts and Base64-encodes a plain name for comparison in the SQL IN list.
		/// </summary>
		private static string EncryptParameterName(string unencryptedParameterName, bool useStrongEncryption)
		{
			byte[] encryptedParameterName;
			if (useStrongEncryption)
			{
				encryptedParameterName = DataEncryptor.Encrypt(Encoding.UTF8.GetBytes(unencryptedParameterName),
					EncryptionType.Aes256, PsmPassword);
			}
			else
			{
				encryptedParameterName = QuickCipher.Common.Encrypt(unencryptedParameterName);
			}
			// Base64 keeps the encrypted bytes usable as text inside the quoted SQL literal.
			return Convert.ToBase64String(encryptedParameterName);
		}

		#endregion Parameter decryption

		#region Parameter grouping

		/// <summary>
		/// Converts the given <see cref="FirmwareConfigurationVersion"/> to a standard string format that can be
		/// compared using string comparison logic.
		/// </summary>
		/// <param name="version">The <see cref="FirmwareConfigurationVersion"/> to convert.</param>
		/// <returns>The normalized version format.</returns>
		private static string NormalizeVersionFormat(FirmwareConfigurationVersion version)
		{
			// An unknown platform is rejected before formatting.
			if (version.FirmwarePlatform == FirmwarePlatform.Unknown)
			{
				throw new ArgumentOutOfRangeException(nameof(version),
					FormattableString.Invariant($"Firmware configuration version {version.String} is currently not supported."));
			}

			// Each part is padded to two digits so string order matches numeric order. A
			// three-digit part would break this; for example "100" sorts before "99" as a string.
			if (version.PlatformVersion >= 100 ||
				version.FirmwareID >= 100 ||
				version.FittingBreakingVersion >= 100 ||
				version.FittingCompatibleVersion >= 100)
			{
				throw new ArgumentOutOfRangeException(nameof(version),
					"PSM is currently using string compares to determine if a firmware is within its range. Version components greater than 99 will break this.");
			}

			// For example platform 3, version 12, firmware 5, breaking 1 and compatible 0 give
			// "03.12.05.01.00".
			return
				FormattableString.Invariant(
					$"{version.PlatformID:D2}.{version.PlatformVersion:D2}.{version.FirmwareID:D2}.{version.FittingBreakingVersion:D2}.{version.FittingCompatibleVersion:D2}");
		}

		/// <summary>
		/// PSM results set typically yields parameters grouped by blocks for which they are valid (E.G. "Block1",
		/// "Block2", etc.) However, the audiology parameters supported by a typical hearing instrument are
		/// yielded by the parameter converter in a 'block free' form. (E.G. "Setting_Enable", "Setting_Enable_P2",
		/// "Setting_P3", etc.) This method is intended to bridge that gap by grouping the parameters by name in
		/// a way that the parameter converter can use. The reason we do not handle all of the block information
		/// internally is because not all parameter converters need to know about blocks or presets.
		/// <p>
		/// Parameters with conditional presets and blocks (E.G. Setting_Enable0, Setting_Enable1, Setting_Enable2)
		/// are reversed to their preset defining names. (E.G. that becomes Setting_Enable determined by the preset
		/// number).
		/// </p>
		/// </summary>
		/// <param name="parameters">The raw parameters out of the PSM.</param>
		/// <param name="presetIndices">List of preset indices for the given hearing instrument.</param>
		/// <returns>The grouped parameter collection.</returns>
		private static IDictionary<string, IList<AudiologyParameter>> GroupParametersByName(
			ICollection<AudiologyParameter> parameters, IReadOnlyList<int> presetIndices)
		{
			// Keys are parameter names, with a preset suffix where one applies; each key collects
			// all rows for that name.
			var groupedParameters =
				new Dictionary<string, IList<AudiologyParameter>>(parameters.Count);
			foreach (AudiologyParameter parameter in parameters)
			{
				// Test for multi-memory preset blocks "EEPROM0"... "EEPROM4"
				if (MemoryBlockPresetProvider.Common.IsPresetBasedMemoryBlockPrefix(parameter.MemoryBlock))
				{
					// Create a new copy of parameters with the same name
					// (ie for Setting_Enable, Setting_Enable becomes Setting_Enable0 -> Setting_Enable4
					for (var i = 0; i < presetIndices.Count; i++)
					{
						// The clone lets each preset copy get its own block name without changing
						// the original row or the other copies.
						var newParameter = parameter.Clone();
						// The suffix is appended as text, so with three presets one row becomes
						// blocks ending in 1, 2 and 3, keyed as name0, name1 and name2.
						newParameter.MemoryBlock += i + 1; // block 0 equates to preset 1
						groupedParameters.AddOrUpdateList(FormattableString.Invariant($"{parameter.Name}{i}"), newParameter);
					}

					continue;
				}

				// Parameters with no resolution set for a single (non preset dependent) block
				// Everything else is handled in the above 'if'
				int? presetIndex =
					MemoryBlockPresetProvider.Common.GetPresetFromMemoryBlock(
						parameter.MemoryBlock);
				// A block tied to one preset adds that preset number to the name; a block with no
				// preset leaves the name as is.
				string parameterName = presetIndex != null ? parameter.Name + presetIndex : parameter.Name;
				groupedParameters.AddOrUpdateList(parameterName, parameter);
			}

			return groupedParameters;
		}

		#endregion Parameter grouping

		#region Parameter query generation

		/// <summary>
		/// Creates PSM query.
		/// </summary>
		/// <param name="productFamilyId">Product id.</param>
		/// <param name="styleId">Style id.</param>
		/// <param name="matrixPeakOutput">Matrix peak output.</param>
		/// <param name="matrixGain">Matrix gain.</param>
		/// <param name="circuitFeaturePackageId">CircuitFeaturePackage id.</param>
		/// <param name="firmwareConfigurationVersion">Firmware configuration version.</param>
		/// <param name="useCase">Parameter set use type.</param>
		/// <returns>String represents a PSM query.</returns>
		private static string CreateAudiologyParametersQuery(
			int productFamilyId,
			int styleId,
			int matrixPeakOutput,
			int matrixGain,
			int circuitFeaturePackageId,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			ParameterSetUseTypePrePiccolo useCase)
		{
			// Invariant culture keeps the numbers free of locale-specific formatting. The
			// normalized version fills both firmware range bounds, and the use case goes in as its
			// integer value.
			return string.Format(CultureInfo.InvariantCulture, GetAudiologyParametersQueryFormat,
				productFamilyId,
				styleId,
				matrixPeakOutput,
				matrixGain,
				circuitFeaturePackageId,
				NormalizeVersionFormat(firmwareConfigurationVersion),
				(int) useCase);
		}

		/// <summary>
		/// Creates PSM query.
		/// </summary>
		/// <param name="productFamilyId">Product id.</param>
		/// <param name="styleId">Style id.</param>
		/// <param name="matrixPeakOutput">Matrix peak output.</param>
		/// <param name="matrixGain">Matrix gain.</param>
		/// <param name="circuitFeaturePackageId">CircuitFeaturePackage id.</param>
		/// <param name="firmwareConfigurationVersion">Firmware configuration version.</param>
		/// <param name="useCase">Parameter set use type.</param>
		/// <param name="parameterNames">Desired parameter names.</param>
		/// <param name="memoryBlockName">Memory block name.</param>
		/// <returns>String represents a PSM query.</returns>
		private static string CreateSpecificAudiologyParametersQuery(
			int productFamilyId,
			int styleId,
			int matrixPeakOutput,
			int matrixGain,
			int circuitFeaturePackageId,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			ParameterSetUseTypePrePiccolo useCase,
			IEnumerable<string> parameterNames,
			string memoryBlockName)
		{
			// The suffix goes on a new line after the base query, so it adds one more AND
			// condition to its WHERE clause. Each name is wrapped in single quotes and joined with
			// commas.
			return CreateAudiologyParametersQuery(productFamilyId, styleId, matrixPeakOutput, matrixGain,
				circuitFeaturePackageId, firmwareConfigurationVersion, useCase) + Environment.NewLine +
				string.Format(CultureInfo.InvariantCulture, GetSpecificAudiologyParametersQueryFormatSuffix,
				String.Join(",", parameterNames.Select(name => "'" + name + "'")), memoryBlockName);
		}

		#endregion Parameter query generation

		#region Data model

		/// <summary>
		/// One result row. The column aliases in the query match these property names.
		/// </summary>
		private class AudiologyParameter
		{
			public int Id { get; set; }

			public string Name { get; set; }

			public string MemoryBlock { get; set; }

			public int Channel { get; set; }

			public double RealValue { get; set; }

			public int UseCaseId { get; set; }

			/// <summary>
			/// Copies every field, so a caller can change MemoryBlock on the copy without affecting
			/// the source row.
			/// </summary>
			public AudiologyParameter Clone()
			{
				return new AudiologyParameter
				{
					Id = this.Id,
					Name = this.Name,
					Channel = this.Channel,
					RealValue = this.RealValue,
					UseCaseId = this.UseCaseId,
					MemoryBlock = this.MemoryBlock
				};
			}
		}

		#endregion Data model
	}
}
