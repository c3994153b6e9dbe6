namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;

	using PRINOZO.Common.ComponentFramework.Data;
	using PRINOZO.Common.Definition.FirmwareStructures;
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.Common.Logging;
	using PRINOZO.Common.Serialization;
	using PRINOZO.TeldeLia.Definition.ProductStructures;
	using PRINOZO.TeldeLia.Parameters.Conversion;

	/// <summary>
	/// Provides access to software parameters for Piccolo products.
	/// </summary>
	internal class ParameterSetDataSubProviderPiccolo : MelverexParameterValuesSQLiteDataProviderBase, IParameterSetProvider
	{
		#region Fields

		/// <summary>
		/// The parameter converter to use for converting parameter data.
		/// </summary>
		private readonly PRINOZO.TeldeLia.Parameters.Conversion.IParameterConverter _parameterConverter;

		/// <summary>
		/// The parameter-value connection provider to use.
		/// </summary>
		[PRINOZO.Common.ComponentFramework.NeedsDependency]
		private readonly IMelverexParameterValuesSQLiteConnectionProvider _connectionProvider;

		/// <summary>
		/// The provider for some data from the manufacturing SQlite database.
		/// </summary>
		[PRINOZO.Common.ComponentFramework.NeedsDependency]
		private readonly PRINOZO.Common.ComponentFramework.Utils.IApplicationCache _applicationCache;

		/// <summary>
		/// Provides access to provider of manufacturing variation data.
		/// </summary>
		[PRINOZO.Common.ComponentFramework.NeedsDependency]
		private readonly IManufacturingVariationDataProvider _manufacturingVariationDataProvider;

		[PRINOZO.Common.ComponentFramework.NeedsDependency]
		private readonly ICategorizedLogger _logger;

		private ICategorizedLogger Logger => _logger;

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ParameterSetDataSubProviderPiccolo" /> class.
		/// </summary>
		/// <param name="parameterConverter">
		/// The parameterConverter parameter.
		/// </param>
		public ParameterSetDataSubProviderPiccolo(PRINOZO.TeldeLia.Parameters.Conversion.IParameterConverter parameterConverter)
			: base()
		{
			// A null converter fails at construction time rather than on the first lookup.
			this._parameterConverter = parameterConverter.ThrowIfNull("parameterConverter");
		}

		#endregion

		#region Overridden Properties

		/// <summary>
		/// Gets the parameter values connection provider for this provider instance.
		/// </summary>
		/// <remarks>
		/// Deriving classes should override this property so that they flow their specific implementation up to the base class.
		/// They can then use the <see cref="ParameterValuesConnectionProvider"/> property to access that instance when
		/// performing their database work.
		/// </remarks>
		protected override IMelverexParameterValuesSQLiteConnectionProvider ParameterValuesConnectionProvider
		{
			// The base class reads its connections through this property, which returns the
			// injected dependency.
			get { return this._connectionProvider; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the factory setting parameter values from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// The factory setting parameter values corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetFactorySettingParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.FactorySetting };

			return this.GetParameterValuesPossiblyFromCache(
					   hearingAidConfiguration,
					   firmwareConfigurationVersion,
					   manufacturingVariationPackageId,
					   parameterSetUseTypes,
					   null);
		}

		/// <summary>
		/// Get's the manufacturing test parameters from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// The manufacturing test parameters corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetManufacturingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			// The manufacturing test values take precedence, and factory settings fill in any
			// parameter they lack.
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.ManufacturingTest, ParameterSetUseTypePiccolo.FactorySetting };

			return this.GetParameterValuesPossiblyFromCache(
					   hearingAidConfiguration,
					   firmwareConfigurationVersion,
					   manufacturingVariationPackageId,
					   parameterSetUseTypes,
					   null);
		}

		/// <summary>
		/// Get's the writeable FOG fitting test parameters from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// The writeable FOG fitting test parameters corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetWriteableFogFittingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			// Precedence runs from fitting test, to manufacturing test, to factory setting.
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.FittingTest, ParameterSetUseTypePiccolo.ManufacturingTest, ParameterSetUseTypePiccolo.FactorySetting };
			// Only the third use type, FactorySetting, is limited to sets tagged with "FOG". The
			// fitting test and manufacturing test sets are read without a tag filter.
			var tagFilters = new[] { null, null, "FOG" };

			var ret = this.GetParameterValuesPossiblyFromCache(
				hearingAidConfiguration,
				firmwareConfigurationVersion,
				manufacturingVariationPackageId,
				parameterSetUseTypes,
				tagFilters);

			// The removal acts on the object returned from the cache. The cached entry keyed by
			// these arguments therefore no longer holds these calibration values for later callers
			// either.
			RemoveReadOnlyFittingTestParameterValues(ret);

			return ret;
		}

		/// <summary>
		/// Get's the writeable fitting test parameters from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// The Writable fitting test parameters corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetAllWriteableFittingTestParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.FittingTest, ParameterSetUseTypePiccolo.ManufacturingTest, ParameterSetUseTypePiccolo.FactorySetting };
			// Three null entries mean no tag filtering for any use type. They still produce a
			// different cache key than passing null.
			var tagFilters = new string[3];

			var ret = this.GetParameterValuesPossiblyFromCache(
				hearingAidConfiguration,
				firmwareConfigurationVersion,
				manufacturingVariationPackageId,
				parameterSetUseTypes,
				tagFilters);

			RemoveReadOnlyFittingTestParameterValues(ret);

			return ret;
		}

		/// <summary>
		/// Removes the fitting test parameters that are read only
		/// </summary>
		/// <param name="instrumentValues">
		/// The instrument values to be filtered
		/// </param>
		private void RemoveReadOnlyFittingTestParameterValues(IAnchoredInstrumentElementValues instrumentValues)
		{
			// Removing a key that is absent is harmless here, so sets without these calibration
			// values pass through unchanged.
			foreach (var parameterIdentifier in new[] {
				new ParameterIdentifier("FbcCalibration", "FbcBulkDelayOverallInFieldCount"),
				new ParameterIdentifier("FbcCalibration", "FbcBulkDelayEstimate"),
				new ParameterIdentifier("FbcCalibration", "FbcBulkDelayPreviousEstimate"),
				new ParameterIdentifier("FbcCalibration", "FbcBulkDelayCompleted"),
				new ParameterIdentifier("FbcCalibration", "FbcBulkDelayInFieldCount") })
			{
				instrumentValues.AnchoredInstrumentValues.Remove(parameterIdentifier);
			}
		}

		/// <summary>
		/// Gets the best fit parameter values from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// The best fit parameter values corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetBestFitParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.BestFit };

			return this.GetParameterValuesPossiblyFromCache(
					   hearingAidConfiguration,
					   firmwareConfigurationVersion,
					   manufacturingVariationPackageId,
					   parameterSetUseTypes,
					   null);
		}

		/// <summary>
		/// Gets the shipping parameter values from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// The shipping parameter values corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetShippingParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			// Ship settings win over best fit, and best fit wins over factory settings for each
			// parameter.
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.ShipSettings, ParameterSetUseTypePiccolo.BestFit, ParameterSetUseTypePiccolo.FactorySetting };

			return this.GetParameterValuesPossiblyFromCache(
					   hearingAidConfiguration,
					   firmwareConfigurationVersion,
					   manufacturingVariationPackageId,
					   parameterSetUseTypes,
					   null);
		}

		/// <summary>
		/// Gets the firmware update default parameter values from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// The firmware update default parameter values corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetFirmwareUpdateDefaultParameterValues(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			// Best fit values win, and factory settings fill the parameters best fit lacks.
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.BestFit, ParameterSetUseTypePiccolo.FactorySetting };

			return this.GetParameterValuesPossiblyFromCache(
					   hearingAidConfiguration,
					   firmwareConfigurationVersion,
					   manufacturingVariationPackageId,
					   parameterSetUseTypes,
					   null);
		}

		/// <summary>
		/// Gets the matrix defining parameter values from the given hearing aid configuration and firmware configuration version.
		/// </summary>
		/// <param name="desiredParameters">
		/// The list of parameters that the client is interested in.
		/// Providers are requested to return all of these parameters.
		/// <para>
		/// If a given parameter is not yet known by a provider, the provider may <b>either</b> throw an exception,
		/// or return <b>null</b> for that parameter.
		/// The consumer can usually rely on <b>null</b> being handled properly
		/// (as in, the value of <b>null</b> was previously returned by the parameter provisioning system, because
		/// the "standard" for that parameter in the instrument is to have no value).
		/// Only use an exception if no other approach is possible.
		/// </para>
		/// </param>
		/// <param name="hearingAidConfiguration">
		/// Hearing aid configuration
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// Firmware configuration
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// Specifies the manufacturing variation to retrieve parameters for.  Specifying
		/// the base variation ID (0) retrieves the parameters that are defined for all manufacturing variations.
		/// </param>
		/// <returns>
		/// The matrix defining parameter values corresponding to the given product and firmware configurations.
		/// </returns>
		public IAnchoredInstrumentElementValues GetMatrixDefiningParameterValues(ISet<ParameterIdentifier> desiredParameters, IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId)
		{
			var parameterSetUseTypes = new[] { ParameterSetUseTypePiccolo.FactorySetting };
			// Only factory setting sets whose tag contains "MatrixDefining" are read.
			// desiredParameters is not used to narrow the result.
			var tagFilters = new[] { "MatrixDefining" };

			return this.GetParameterValuesPossiblyFromCache(
					   hearingAidConfiguration,
					   firmwareConfigurationVersion,
					   manufacturingVariationPackageId,
					   parameterSetUseTypes,
					   tagFilters);
		}

		/// <summary>
		/// Gets the parameter set version.
		/// </summary>
		/// <remarks>
		/// The returned version numbers correspond to the parameter set instance version of the hearing assistance product
		/// subsystem in the manufacturing system.
		/// </remarks>
		/// <param name="hearingAidConfigurationId">
		/// Id of the hearing aid configuration.
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// The firmware configuration version.
		/// </param>
		/// <returns>
		/// The version numbers corresponding to the parameter set instance version of the hearing assistance product
		/// subsystem in the manufacturing system.
		/// </returns>
		public (int Major, int Minor) GetParameterSetVersion(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			const string SqlGetMajor = @"SELECT VERSION
										FROM PARAMETER_SET_VERSION
										WHERE NAME = 'ParameterSetManufacturingVersionMajor' ";
			const string SqlGetMinor = @"SELECT VERSION
										FROM PARAMETER_SET_VERSION
										WHERE NAME = 'ParameterSetManufacturingVersionMinor' ";

			// Each query returns one scalar from the PARAMETER_SET_VERSION table. Neither depends
			// on the configuration ID or the firmware version that are passed in.
			return (this.ExecuteScalar<int>(SqlGetMajor), this.ExecuteScalar<int>(SqlGetMinor));
		}

		/// <summary>
		/// Gets the parameter values for the given product and firmware configurations. If the values are cached, then the cached values are used, otherwise the
		/// values are loaded from the database and cached (and then retrieved from the cache).
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// The hearing aid configuration.
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// The firmware configuration.
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// Specifies the manufacturing variation to retrieve parameters for.  Specifying
		/// the base variation ID (0) retrieves the parameters that are defined for all manufacturing variations.
		/// </param>
		/// <param name="orderedParameterSetUseTypes">
		/// The parameter set use types to retrieve in the given order.
		/// </param>
		/// <param name="tagFilters">
		/// The tag filters to apply to each of the given <paramref name="orderedParameterSetUseTypes"/>.
		/// </param>
		/// <returns>
		/// The parameter values for the given product and firmware configurations.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// If <paramref name="hearingAidConfiguration"/> is not valid.
		/// </exception>
		private IAnchoredInstrumentElementValues GetParameterValuesPossiblyFromCache(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			int manufacturingVariationPackageId,
			ParameterSetUseTypePiccolo[] orderedParameterSetUseTypes,
			string[] tagFilters)
		{
			// Both checks run before any cache lookup. An invalid configuration therefore throws
			// InvalidOperationException directly and is not wrapped as a DataException.
			if (hearingAidConfiguration.Side == Side.Unknown)
			{
				throw new InvalidOperationException("IHearingAidConfiguration.Side cannot be Unknown when using Piccolo products.");
			}

			// The style name is used both in the cache key and as the
			// HARDWARE_PARAMETER_SET_STYLE.NAME filter, so it must not be empty.
			if (String.IsNullOrEmpty(hearingAidConfiguration.HardwareParameterSetStyle))
			{
				throw new InvalidOperationException("IHearingAidConfiguration.HardwareParameterSetStyle must be filled in when using Piccolo products.");
			}

			// We need to include the product, firmware configuration, and use type in the cache key, so that we get separate cache objects for different product/
			// firmware/useType combinations.
			var cacheUseType = String.Join(",", orderedParameterSetUseTypes);
			// Each ordered use-type list gets its own named cache. For example, FittingTest,
			// ManufacturingTest, FactorySetting gives
			// "PSM-FittingTest,ManufacturingTest,FactorySetting", so the same types in a different
			// order use a different cache.
			var cacheName = FormattableString.Invariant($"PSM-{cacheUseType}");

			// The cache key holds the configuration object together with its Side, CrosDeviceType
			// and HardwareParameterSetStyle, the firmware version, the variation package ID as
			// passed in, the use-type list and the compounded tag filters. Two requests share one
			// entry only when all of these compare equal.
			var cache = this._applicationCache.GetCache<(IHearingAidConfiguration hearingAidConfiguration, Side side, CrosDeviceType crosDeviceType, string hardwareParameterSetStyle, FirmwareConfigurationVersion firmwareConfigurationVersion, int manufacturingVariationPackageId, string cacheUseType, string tagFilter), IAnchoredInstrumentElementValues>(cacheName, 2);
			// A null or empty tagFilters array gives a null key part. A non-empty array is joined
			// with commas, so the three nulls from GetAllWriteableFittingTestParameterValues
			// become ",," and are cached apart from a null filter. Likewise { null, null, "FOG" }
			// becomes ",,FOG".
			var tagFiltersCompounded = (tagFilters ?? Array.Empty<string>()).Length == 0 ? null : String.Join(",", tagFilters);

			try
			{
				// The factory delegate runs only when the key is not already cached. The database
				// work, the variation upgrade and its log lines therefore happen once per key, and
				// callers share the cached result.
				return cache.AddOrGetExisting(
						(hearingAidConfiguration, hearingAidConfiguration.Side, hearingAidConfiguration.CrosDeviceType, hearingAidConfiguration.HardwareParameterSetStyle, firmwareConfigurationVersion, manufacturingVariationPackageId, cacheUseType, tagFiltersCompounded),
						() => this.GetParameterValuesFromDatabase(hearingAidConfiguration, firmwareConfigurationVersion, manufacturingVariationPackageId, orderedParameterSetUseTypes, tagFilters));
			}
			catch (Exception e)
			{
				// Every failure, including a DataException raised when no parameter sets are
				// mapped, is wrapped here so the message carries the full configuration. The
				// original exception stays available as the inner exception.
				throw new DataException(FormattableString.Invariant($"Error in PSM query for hearing aid configuration:{Environment.NewLine}{hearingAidConfiguration}"), e);
			}
		}

		/// <summary>
		/// Gets the parameter values for the given product and firmware configurations from the database.
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// The hearing aid configuration.
		/// </param>
		/// <param name="firmwareConfigurationVersion">
		/// The firmware configuration.
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// Specifies the manufacturing variation to retrieve parameters for.  Specifying
		/// the base variation ID (0) retrieves the parameters that are defined for all manufacturing variations.
		/// </param>
		/// <param name="orderedParameterSetUseTypes">
		/// The parameter set use types to retrieve in the given order.
		/// </param>
		/// <param name="tagFilters">
		/// The tag filters to apply to each of the given <paramref name="orderedParameterSetUseTypes"/>.
		/// </param>
		/// <returns>
		/// The parameter values for the given product and firmware configurations.
		/// </returns>
		private IAnchoredInstrumentElementValues GetParameterValuesFromDatabase(
			IHearingAidConfiguration hearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			int manufacturingVariationPackageId,
			ParameterSetUseTypePiccolo[] orderedParameterSetUseTypes,
			string[] tagFilters)
		{
			var originalManufacturingVariationPackageId = manufacturingVariationPackageId;  // Used for logging only.
			// The base variation 0 is never checked or upgraded. A nonzero ID is used only if it
			// is valid for the configuration, possibly replaced by its upgrade, and otherwise
			// falls back to 0.
			if (manufacturingVariationPackageId != 0)
			{
				// Upgrade manufacturingVariationPackageId (if necessary).
				//
				// Is this a variation we know about?
				if (this._manufacturingVariationDataProvider.GetValidManufacturingVariationPackages(hearingAidConfiguration)?.Contains(manufacturingVariationPackageId) == true)
				{
					// This variation ID is known, so do an upgrade check.
					var upgradeManufacturingVariationPackageId = this._manufacturingVariationDataProvider.CheckForManufacturingVariationPackageUpgrade(hearingAidConfiguration, manufacturingVariationPackageId);

					// Did we find a new ID to use?
					if (upgradeManufacturingVariationPackageId != 0)
					{
						manufacturingVariationPackageId = upgradeManufacturingVariationPackageId;

						ExtendCategorizedLogger.Debug(Logger, FormattableString.Invariant($"The manufacturingVariationPackageId of {originalManufacturingVariationPackageId} was provided, the upgrade check returned ID {upgradeManufacturingVariationPackageId}."));
					}
				}
				else
				{
					// We don't recognize this variation ID, so just use the base variation.
					manufacturingVariationPackageId = 0;
				}
			}

			ExtendCategorizedLogger.Info(Logger, $"Using manufacturingVariationPackageId {manufacturingVariationPackageId} (originally {originalManufacturingVariationPackageId}) with configuration {hearingAidConfiguration} on firmware configuration {firmwareConfigurationVersion}");

			// Remove the last digit from the firmware configuration in order to be able to match
			// against DataMemberVersion_MinimumParameterSet in the database.
			var fwConfigWithoutLastDigit = new FirmwareConfigurationVersion(
				firmwareConfigurationVersion.PlatformID,
				firmwareConfigurationVersion.PlatformVersion,
				firmwareConfigurationVersion.FirmwareID,
				firmwareConfigurationVersion.FittingBreakingVersion,
				0);

			// Get set of parameter IDs.
			var paramSetIdCommaSepList = this.GetParamValues_Part1(hearingAidConfiguration, manufacturingVariationPackageId);

			// Execute parameter set data retrieval for each of the ordered parameter set use types.
			// Use a GPB parameter deserializer for best efficiency, and fill an Instrument Parameter Values container.
			// Aside from efficiency, this also prevents accidental modification of the parameter set
			// that is only serving as read-only data in the cache.
			var parameterSerializer = new GpbSerializer<AnchoredInstrumentValues>();
			// The deserialized values are collected in this container and handed to the converter.
			// The cached result is the converter's output, not this container.
			var parameterValues = new DigitalInstrumentValues();

			for (var i = 0; i < orderedParameterSetUseTypes.Length; i++)
			{
				var parameterSetUseType = orderedParameterSetUseTypes[i];
				// tagFilters is indexed in step with orderedParameterSetUseTypes, so a non-null
				// array must be at least as long as the use-type array or this throws. A null
				// entry means no tag filtering for that use type.
				var tagFilter = tagFilters == null ? null : tagFilters[i];

				var data = this.GetParamValues_Part2(firmwareConfigurationVersion, tagFilter, fwConfigWithoutLastDigit, paramSetIdCommaSepList, parameterSetUseType);

				foreach (var parameterSetData in data)
				{
					foreach (var parameter in parameterSerializer.DeserializeFromBytes(parameterSetData.Data))
					{
						// Add only those parameters that have not already been added.
						if (!parameterValues.ContainsKey(parameter.Key))
						{
							parameterValues.Add(parameter);
						}
					}
				}
			}

			var parameterNames = new[]
			{
				new ParameterIdentifier("IndicatorEmAlertCancelled", "ToneCount"),
				new ParameterIdentifier("IndicatorEmAlertDelivered", "ToneCount"),
				new ParameterIdentifier("IndicatorEmAlertSent", "ToneCount"),
				new ParameterIdentifier("IndicatorEmAlertSendFailed", "ToneCount"),
				new ParameterIdentifier("IndicatorEmAlertCancelFailed", "ToneCount"),
				new ParameterIdentifier("IndicatorPhoneLeftBehindAlert", "ToneCount")
			};

			foreach (var parameterName in parameterNames)
			{
				if (parameterValues.ContainsKey(parameterName))
				{
					// The value is compared through its string form, so only values whose ToString
					// gives exactly "0" are replaced. Missing keys are left absent and are not
					// added.
					if (parameterValues[parameterName].ToString() == "0")
					{
						// A tone count of 0 is raised to 1 for these alert indicators. Any other
						// value is kept as it is.
						parameterValues[parameterName] = 1;
					}
				}
			}

			// By using the parameter converter, the values will become decoupled from the Serialization layer.
			return this._parameterConverter.ConvertFirmwareParametersToAnchoredInstrumentElementValues(parameterValues, firmwareConfigurationVersion);
		}

		/// <summary>
		/// Part one of the query to compose the database lookup of the parameter values
		/// </summary>
		/// <param name="hearingAidConfiguration">
		/// configuration object for lookup
		/// </param>
		/// <param name="manufacturingVariationPackageId">
		/// The manufacturing variation package identifier.
		/// </param>
		/// <returns>
		/// string of the param set ids
		/// </returns>
		private string GetParamValues_Part1(IHearingAidConfiguration hearingAidConfiguration, int manufacturingVariationPackageId)
		{
			string SqlGetParameterSetIds = @"
				SELECT PARAMETER_SET_IDS
				FROM DYNAMIC_HEARING_AID_CONFIGURATION
					INNER JOIN HEARING_AID_CONFIGURATION ON DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_CONFIGURATION_ID = HEARING_AID_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_CONFIGURATION ON HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_CONFIGURATION_ID = HEARING_AID_DESIGN_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_CONFIGURATION.HEARING_AID_DESIGN_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HEARING_AID_DESIGN_ID 
																				AND DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.ID
					INNER JOIN HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HARDWARE_PARAMETER_SET_STYLE_ID = HARDWARE_PARAMETER_SET_STYLE.ID
					INNER JOIN PARAMETER_SET_KEYS ON DYNAMIC_HEARING_AID_CONFIGURATION.PARAMETER_SET_KEYS_ID = PARAMETER_SET_KEYS.ID
				WHERE HEARING_AID_CONFIGURATION.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				  AND EAR_SIDE_ID = ?
				  AND CROS_DEVICE_TYPE_ID = ?
				  AND HARDWARE_PARAMETER_SET_STYLE.NAME = ? 
			";

			if (manufacturingVariationPackageId != 0)
			{
				// The package ID is an int, so formatting it into the SQL with the invariant
				// culture yields only digits. For the base ID 0 this clause is left out, and rows
				// of every variation for the configuration can match.
				SqlGetParameterSetIds += FormattableString.Invariant($" AND DYNAMIC_HEARING_AID_CONFIGURATION.MANUFACTURING_VARIATION_PACKAGE_ID IN (SELECT ID FROM MANUFACTURING_VARIATION_PACKAGE WHERE AID_STORAGE_MANUFACTURING_VARIATION_PACKAGE_ID = {manufacturingVariationPackageId}) ");
			}

			// Side is passed as its integer value. CrosDeviceType is zero-based in code but
			// one-based in the database, so code value 0 is queried as 1.
			var encodedParameterSetIds = this.ExecuteScalar<string>(SqlGetParameterSetIds, hearingAidConfiguration.HearingAidConfigurationId, (int)hearingAidConfiguration.Side, (int)hearingAidConfiguration.CrosDeviceType + 1 /*convert base 0 to base 1*/, hearingAidConfiguration.HardwareParameterSetStyle);

			// A null or empty result means no row matched the configuration, side, CROS type,
			// style and variation. This is reported as a DataException rather than as an empty
			// parameter set.
			if (String.IsNullOrEmpty(encodedParameterSetIds))
			{
				throw new DataException($"No parameters mapped to HearingAidConfiguration: {hearingAidConfiguration}");
			}

			// The column holds the ID list in an encoded form. The decoded comma-separated list is
			// later placed directly inside the IN (...) clause of GetParamValues_Part2.
			return MelverexEncodingAndCompression.DecodeDeltaIdCommaList(encodedParameterSetIds);
		}

		/// <summary>
		/// Returns an enumerable collection of parameter data for the given parameters and parameter use type.
		/// </summary>
		/// <param name="firmwareConfigurationVersion">
		/// The firmware configuration version.
		/// </param>
		/// <param name="tagFilter">
		/// The tag filter to filter results to only parameter sets that match the tag filter, if <b>null</b> then no filtering by tag will take place.
		/// </param>
		/// <param name="fwConfigWithoutLastDigit">
		/// The firmware configuration without last digit.
		/// </param>
		/// <param name="paramSetIdCommaSepList">
		/// The parameter set ID comma sep list.
		/// </param>
		/// <param name="parameterSetUseType">
		/// The parameter set use type.
		/// </param>
		/// <returns>
		/// The parameter data collection
		/// </returns>
		private ICollection<ParameterSetDataRecord> GetParamValues_Part2(FirmwareConfigurationVersion firmwareConfigurationVersion, string tagFilter, FirmwareConfigurationVersion fwConfigWithoutLastDigit, string paramSetIdCommaSepList, ParameterSetUseTypePiccolo parameterSetUseType)
		{
			const string SqlGetParameterValues = @"
				SELECT DATA
				FROM PARAMETER_SET
				WHERE PARAMETER_SET.PARAMETER_SET_USE_CASE_ID = ?
				  AND ? >= MIN_FIRMWARE_CONFIGURATION_BIG_INT	
				  AND ? <= MAX_FIRMWARE_CONFIGURATION_BIG_INT
				  AND ID in ({0})
				";

			// The ID list comes from the database decode above and is inserted into the text of
			// the SQL. The firmware versions and the tag filter are passed as bound parameters
			// instead.
			var sql = String.Format(CultureInfo.InvariantCulture, SqlGetParameterValues, paramSetIdCommaSepList);
			// The order here must match the ? placeholders: use case ID, full firmware version,
			// then the version without its last field. The tag filter, when present, is added
			// last.
			var parameters = new List<object> { (int)parameterSetUseType, firmwareConfigurationVersion.AsInt64(), fwConfigWithoutLastDigit.AsInt64() };

			if (tagFilter != null)
			{
				// This is a substring match, so "FOG" matches any tag that contains those letters
				// anywhere. LIKE wildcards inside the filter value are not escaped.
				sql += " AND PARAMETER_SET.TAG LIKE '%' || ? || '%'";
				parameters.Add(tagFilter);
			}

			return this.ExecuteQuery<ParameterSetDataRecord>(sql, parameters.ToArray());
		}

		/// <summary>
		/// A single row from the parameter set data table.
		/// </summary>
		private class ParameterSetDataRecord
		{
			/// <summary>
			/// Gets or sets a reference to the data.
			/// </summary>
			public byte[] Data { get; set; }
		}

		/// <summary>
		/// The Piccolo use types for parameter sets, as per the data definition for Piccolo.
		/// </summary>
		private enum ParameterSetUseTypePiccolo
		{
			/// <summary>
			/// Escape value.
			/// </summary>
			Unknown = 0,

			/// <summary>
			/// Factory setting parameter set.
			/// </summary>
			FactorySetting = 1,

			/// <summary>
			/// Manufacturing test parameter set.
			/// </summary>
			ManufacturingTest = 2,

			/// <summary>
			/// Fitting test parameter set.
			/// </summary>
			FittingTest = 3,

			/// <summary>
			/// Best fit parameter set.
			/// </summary>
			BestFit = 4,

			/// <summary>
			/// Ship settings parameter set.
			/// </summary>
			ShipSettings = 5
		}

		#endregion
	}
}
