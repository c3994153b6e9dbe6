/*
 * Builds the parameter values for a custom preset by reading a source preset from the hearing aid
 * and re-keying those values to the custom preset slot. CreateCustomPresetFromExistingPresetAsync
 * reads the source values through GetSourcePresetInformation, maps each identifier to its
 * custom-preset counterpart, can replace the volume, balance and tinnitus default indices with the
 * device's current indices, and finally strips excluded parameters.
 * CreateCustomPresetWithEnvironmentalOffsetsAsync reads the same source values but hands them to
 * the stateless environments service to apply environment offsets. OnDependenciesResolved caches
 * the configuration key and repository container from the virtual hearing aid, and both public
 * methods throw until it has run.
 */
namespace PRINOZO.Fitting.Services.CustomPresetCreation.Implementation
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.DataAccess;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Fitting.Services.Framework;
    using PRINOZO.FCP.Parameters.Interfaces;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.TeldeLia.DataAccess;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Framework.Data;
    using PRINOZO.VirtualFitting.HearingAid.Factory;
    using PRINOZO.VirtualFitting.Services.StatelessEnvironments;
    using PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    /// <inheritdoc cref="ICustomPresetCreationService"/>
    public class CustomPresetCreationService : ICustomPresetCreationService, IDependencyResolutionListener
    {
        #region Fields

        private readonly ICategorizedLogger _categorizedLogger;
        /// <summary>
        /// Zero-based index of the slot that receives the custom preset, read once at construction;
        /// its parameter context is named "Memory" followed by this index plus one.
        /// </summary>
        private readonly int _customPresetIndex;
        private readonly IPresetConfiguration _presetConfiguration;
        private readonly IStatelessEnvironmentsService _statelessEnvironmentsService;
        private readonly ICustomPresetParameterIdentifierProvider _customPresetIdProvider;

        /// <summary>
        /// Set by the first OnDependenciesResolved call together with the two fields below, which
        /// are passed to every stateless environments call.
        /// </summary>
        private bool _dependenciesResolved;
        private IHearingAidConfigurationKey _hearingAidConfigurationKey;
        private RepositoryContainer _repositoryContainer;
        
        /// <summary>
        /// The constructor does not assign the fields marked NeedsDependency, so they must be set
        /// before OnDependenciesResolved or either public method runs.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        [NeedsDependency]
        private readonly IHearingAidController _hearingAidController;

        [NeedsDependency]
        private readonly FCP.Protocols.Piccolo.Generated.IPiccoloProtocolServices _piccoloProtocolServices;

        [NeedsDependency]
        private readonly FCP.Protocols.Piccolo.IPiccoloCommandProcessor _commandProcessor;

        #endregion Fields

        #region ctors

        /// <summary>
        /// Instantiates the <see cref="CustomPresetCreationService"/> instance.
        /// </summary>
        /// <param name="logger">The logging category for creation activities.</param>
        /// <param name="presetConfiguration">Contains product-specific preset index values.</param>
        /// <param name="customPresetParameterIdentifierProvider">Provides parameter identifiers by preset for product-specific values.</param>
        /// <param name="statelessEnvironmentsService">The stateless environments service.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="logger"/>
        /// or
        /// <paramref name="presetConfiguration"/>
        /// or
        /// <paramref name="customPresetParameterIdentifierProvider"/>
        /// or
        /// <paramref name="statelessEnvironmentsService"/>
        /// </exception>
        public CustomPresetCreationService(Common.Logging.Logger logger, IPresetConfiguration presetConfiguration, ICustomPresetParameterIdentifierProvider customPresetParameterIdentifierProvider, IStatelessEnvironmentsService statelessEnvironmentsService)
        {
            // The logger is only null-checked; all logging goes through the category-bound logger
            // created from it.
            logger.ThrowIfNull(nameof(logger));
            this._categorizedLogger = logger.BindCategory(nameof(CustomPresetCreationService));
            
            this._presetConfiguration = presetConfiguration.ThrowIfNull(nameof(presetConfiguration));
            // Taken once here, so every custom-slot context name built later uses the same index
            // for the lifetime of the service.
            this._customPresetIndex = this._presetConfiguration.GetMobilePresetIndex();
            
            this._customPresetIdProvider = customPresetParameterIdentifierProvider.ThrowIfNull(nameof(customPresetParameterIdentifierProvider));
            this._statelessEnvironmentsService = statelessEnvironmentsService.ThrowIfNull(nameof(statelessEnvironmentsService));
        }

        #endregion ctors

        #region Properties

        /// <inheritdoc/>
        public IList<ParameterIdentifier> CustomPresetParameterIdentifierExclusions => this._customPresetIdProvider.CustomPresetParameterExclusions;

        #endregion Properties

        #region Methods

        /// <inheritdoc/>
        public void OnDependenciesResolved()
        {
            // The guard makes repeated notifications harmless: the cached key and repository
            // container come only from the first call.
            if (!this._dependenciesResolved)
            {
                this._hearingAidConfigurationKey = this._hearingAidController.VirtualHearingAid.HearingAidConfiguration.ToHearingAidConfigurationKey();
                this._repositoryContainer = this._hearingAidController.VirtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer;

                this._dependenciesResolved = true;
            }
        }

        /// <inheritdoc/>
        public async Task<DigitalInstrumentValues> CreateCustomPresetFromExistingPresetAsync(int sourcePresetIndex, bool overwriteWithMonitorValues, bool overwriteWithCurrentVolumeIndices = true)
        {
            // Precondition: OnDependenciesResolved must have run, because the cached key,
            // repository container and injected dependencies are all used below.
            if (!this._dependenciesResolved)
            {
                throw new InvalidOperationException("Dependencies must be resolved before this service can be used.");
            }

            // Any index not listed in ProductPresets is rejected before anything is read from the
            // device.
            if (!this._presetConfiguration.ProductPresets.Contains(sourcePresetIndex))
            {
                throw new ArgumentOutOfRangeException($"Preset index provided ({sourcePresetIndex}) is not a valid source preset.");
            }

            // Returns the source preset's values still keyed in the source context, with active
            // memory monitor values already written over them when requested.
            var sourcePresetInformation = await this.GetSourcePresetInformation(sourcePresetIndex, overwriteWithMonitorValues).ConfigureAwait(false);

            // Produces a new collection keyed by custom-preset identifiers; the values themselves
            // are carried over unchanged.
            var customPresetValues = this.GetDivWithCustomPresetIdentifiers(sourcePresetInformation);

            // This runs on the re-keyed values, so the default-index parameters and the maximum
            // applied volume are looked up by their custom-preset identifiers.
            if (overwriteWithCurrentVolumeIndices)
            {
                await this.UpdateDivWithDefaultControlIndicesAsync(customPresetValues, sourcePresetInformation).ConfigureAwait(false);
            }

            // Exclusions are removed last, so the returned values never hold an excluded
            // identifier or the volume control step size, whatever the earlier steps did.
            this.RemoveParametersExcludedFromCustomPresets(customPresetValues);

            return customPresetValues;
        }

        /// <inheritdoc/>
        public async Task<DigitalInstrumentValues> CreateCustomPresetWithEnvironmentalOffsetsAsync(int parentPresetIndex, EnvironmentName environmentName)
        {
            if (!this._dependenciesResolved)
            {
                throw new InvalidOperationException("Dependencies must be resolved before this service can be used.");
            }

            // An environment that the stateless environments service does not support ends the
            // call with NotImplementedException before any read.
            if (!StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                throw new NotImplementedException($"This method does not accept an Environment of {environmentName.Name}");
            }

            this._categorizedLogger.Info($"Applying offsets for {environmentName.Name} to the parent preset's copied digital instrument values.");

            // Monitor overwrite is off here, so only stored preset values are used, plus whatever
            // parameters the environment reports it needs to read.
            var SourcePresetInformation = await this.GetSourcePresetInformation(parentPresetIndex, false, environmentName).ConfigureAwait(false);

            // GetDivWithCustomPresetIdentifiers is not called on this path; the custom preset
            // index is passed to ApplyEnvironmentToParameters instead.
            var customPresetDiv = this._statelessEnvironmentsService.ApplyEnvironmentToParameters(this._hearingAidConfigurationKey, this._repositoryContainer, SourcePresetInformation.SourcePresetDigitalInstrumentValues, environmentName, this._customPresetIndex);

            this.RemoveParametersExcludedFromCustomPresets(customPresetDiv);

            return customPresetDiv;
        }

        /// <summary>
        /// Each source value is stored under the identifier that the provider returns for its key
        /// and the source preset index; the capacity is sized from the source count.
        /// </summary>
        private DigitalInstrumentValues GetDivWithCustomPresetIdentifiers(SourcePresetInformation sourcePresetInformation)
        {
            var customPresetDiv = new DigitalInstrumentValues(sourcePresetInformation.SourcePresetDigitalInstrumentValues.Count);

            foreach (var sourcePresetParameter in sourcePresetInformation.SourcePresetDigitalInstrumentValues)
            {
                var customMemoryParameter = this._customPresetIdProvider.GetCustomPresetParameterIdentifier(sourcePresetParameter.Key, sourcePresetInformation.SourcePresetIndex);

                customPresetDiv.Add(customMemoryParameter, sourcePresetParameter.Value);
            }

            return customPresetDiv;
        }

        /// <summary>
        /// Each listed exclusion and the volume control step size are removed only when present, so
        /// absent identifiers are skipped without error.
        /// </summary>
        private void RemoveParametersExcludedFromCustomPresets(DigitalInstrumentValues customPresetDiv)
        {
            foreach (var paramToBeExcluded in this._customPresetIdProvider.CustomPresetParameterExclusions)
            {
                if (customPresetDiv.ContainsKey(paramToBeExcluded))
                {
                    customPresetDiv.Remove(paramToBeExcluded);
                }
            }

            // The step size is removed even when it is not on the exclusion list.
            if (customPresetDiv.ContainsKey(this._customPresetIdProvider.VolumeControlStepSizeParameter))
            {
                customPresetDiv.Remove(this._customPresetIdProvider.VolumeControlStepSizeParameter);
            }
        }

        /// <summary>
        /// The three reads go to the device in a single ExecuteCommandsAsync call, and the tuple
        /// returns the responses in command order. The default token means the call cannot be
        /// cancelled. Volume and balance indices go through position-map constraining, while the
        /// tinnitus index is written exactly as the device reports it.
        /// </summary>
        private async Task UpdateDivWithDefaultControlIndicesAsync(DigitalInstrumentValues customPresetDiv, SourcePresetInformation sourcePresetInformation)
        {
            var cancellationToken = default(System.Threading.CancellationToken);

            var userInterfaceSubsystem = this._piccoloProtocolServices.Programming.Device.UserInterface;

            var getMicrophoneVolumeStateCommand = userInterfaceSubsystem.GetMicrophoneVolumeStateV1.CreateCommand();
            var getTinnitusVolumeStateCommand = userInterfaceSubsystem.GetTinnitusVolumeStateV1.CreateCommand();
            var getBalanceStateCommand = userInterfaceSubsystem.GetBalanceStateV1.CreateCommand();

            var (microphoneResponse, tinnitusResponse, balanceResponse) = await this._commandProcessor.ExecuteCommandsAsync(getMicrophoneVolumeStateCommand, getTinnitusVolumeStateCommand, getBalanceStateCommand, cancellationToken).ConfigureAwait(false);

            // Returns 0 when no usable maximum applied volume exists. Only a value above 0 later
            // shortens the volume search range.
            var dynamicReserveGainValue = this.GetDynamicReserveGainValue(customPresetDiv);

            // Verify / Update DIV with constrained default volume control index.
            if (this.TryConstrainDefaultIndexByPositionMap("Volume Control", "GainPerPreset", microphoneResponse.Index, sourcePresetInformation.VolumeControlTableState, dynamicReserveGainValue, out var newVolumeDefaultIndex))
            {
                // The volume default index changes only when position map data was found;
                // otherwise the copied value stays as it is.
                this.UpdateDivWithDefaultControlIndex(customPresetDiv, this._customPresetIdProvider.VolumeDefaultIndexParameter, newVolumeDefaultIndex.Value);
            }

            // Verify / Update DIV with constrained default WiCROS balance index.
            if (this.TryConstrainDefaultIndexByPositionMap("CROS/BiCROS", "BiCrosBalance", balanceResponse.Index, null, null, out var newWiCrosBalanceDefaultIndex))
            {
                // Balance is constrained with no table state and no reserve gain, so only the
                // plain position-map search applies to it.
                this.UpdateDivWithDefaultControlIndex(customPresetDiv, this._customPresetIdProvider.WiCrosBalanceDefaultIndexParameter, newWiCrosBalanceDefaultIndex.Value);
            }

            // Update DIV with tinnitus therapy default index.
            this.UpdateDivWithDefaultControlIndex(customPresetDiv, this._customPresetIdProvider.TinnitusTherapyDefaultIndexParameter, tinnitusResponse.Index);
        }

        /// <summary>
        /// Only overwrites an identifier that is already present and never adds one, so a missing
        /// default-index parameter just leaves a debug log.
        /// </summary>
        private void UpdateDivWithDefaultControlIndex(DigitalInstrumentValues customPresetDiv, ParameterIdentifier parameterToUpdate, int newValue)
        {
            if (customPresetDiv.ContainsKey(parameterToUpdate))
            {
                this._categorizedLogger.Debug($"Updating the custom preset value for {parameterToUpdate} to {newValue}.");
                customPresetDiv[parameterToUpdate] = newValue;
            }
            else
            {
                this._categorizedLogger.Debug($"Attempted to update the custom preset value for {parameterToUpdate}, but the identifier was not found in the DIV.");
            }
        }

        /// <summary>
        /// Maps a desired index onto the values allowed by a feature's position map. The first
        /// parameter value of each map entry is taken, converted to an integer and sorted
        /// ascending. The method returns the smallest value at or above the desired index within a
        /// search range, and falls back to a range end when nothing qualifies. A volume control
        /// step size can clamp the desired index and, when reserve gain is positive, shorten that
        /// range.
        /// </summary>
        private bool TryConstrainDefaultIndexByPositionMap(string featureName, string adjustmentName, int desiredDefaultIndex, VolumeControlTableState volumeControlTableState, int? dynamicReserveGain, out int? constrainedDefaultIndex)
        {
            // Stays null whenever the method returns false, so callers must use the value only
            // after a true result.
            constrainedDefaultIndex = null;

            // Find position map data.
            if (!this._hearingAidController.VirtualHearingAid.VirtualHearingAidCreationData.FeatureDataDictionary.TryGetValue(featureName, out var volumeControlFeatureData)
                || !volumeControlFeatureData.AdjustmentDataDictionary.TryGetValue(adjustmentName, out var volumeControlGainPerPresetData) || volumeControlGainPerPresetData == null)
            {
                // A false result makes the caller leave the copied value unchanged.
                this._categorizedLogger.Info($"Could not find position map data for {adjustmentName} to constrain default index by.");
                return false;
            }

            // Find the first possible integer parameter value for each position map entry.
            var validIntegerParameterValues = volumeControlGainPerPresetData.PositionMapData?.Values?.Select(x => x.ParameterValues?.FirstOrDefault())?.ToArray();

            // A null or empty list means there is nothing to constrain against.
            if (validIntegerParameterValues is null || (validIntegerParameterValues?.Length ?? 0) == 0)
            {
                this._categorizedLogger.Info($"{adjustmentName} position map data does not contain parameter values to constrain default index by.");
                return false;
            }

            // Convert.ToInt32 turns a null element into 0. Duplicate values are kept, so two
            // entries can share a value.
            var sortedIntegerParameterValues = validIntegerParameterValues.Select(x => Convert.ToInt32(x, CultureInfo.InvariantCulture)).OrderBy(x => x).ToArray();

            // maxZeroIndex is the last array position the search may reach, and maxParameterValue
            // is the largest map value. For example, with values 0, 4, 8, 12 and 16, maxZeroIndex
            // is 4 and maxParameterValue is 16.
            var maxZeroIndex = sortedIntegerParameterValues.Length - 1;
            var maxParameterValue = sortedIntegerParameterValues.Last();

            // Only the volume path passes table state. Without it, the desired index is not
            // clamped and the full sorted range is searched.
            if (volumeControlTableState?.VolumeControlStepSize is int volumeControlStepSize)
            {
                // Integer division applies: a step size of 4 gives 2, and a step size of 5 also
                // gives 2, so the constraint needs more than three map positions.
                if (maxZeroIndex > volumeControlStepSize / 2)
                {
                    // Constrain desired index by volume control index range.
                    desiredDefaultIndex = desiredDefaultIndex.LimitByBounds(volumeControlTableState.VolumeMinIndex, volumeControlTableState.VolumeMaxIndex);

                    // The outer check keeps the shortened maxZeroIndex at 1 or more. With the
                    // example values and a step size of 4, it drops from 4 to 2, so the top two
                    // positions cannot be chosen.
                    if (dynamicReserveGain is int dynRsrv && (dynRsrv > 0))
                    {
                        // Constrain max zero index by STEP_INDEX / 2 so the dynamic reserve gain offset is maintained at maximum volume index.                    
                        maxZeroIndex = maxZeroIndex - (volumeControlStepSize / 2);
                    }
                }
            }

            // Find smallest zero index greater than or equal to the desired default index.
            for (int i = 0; i <= maxZeroIndex; i++)
            {
                // Because the array is ascending, the first hit is the smallest map value at or
                // above the desired index.
                if (sortedIntegerParameterValues[i] >= desiredDefaultIndex)
                {
                    constrainedDefaultIndex = sortedIntegerParameterValues[i];
                    break;
                }
            }

            // Constrain default index by position map data.
            if (!constrainedDefaultIndex.HasValue)
            {
                // When no value was found, the first branch can only be reached if the range was
                // shortened. With the shortened example, a desired index of 9 checks 0, 4 and 8,
                // finds no hit, and since 9 is at most 16 it gets 8. A desired index of 20 with no
                // table state gets 16.
                if (desiredDefaultIndex <= maxParameterValue)
                {
                    constrainedDefaultIndex = constrainedDefaultIndex ?? sortedIntegerParameterValues[maxZeroIndex];
                }
                else
                {
                    constrainedDefaultIndex = constrainedDefaultIndex ?? maxParameterValue;
                }
            }

            // The desired index in this log is the value after clamping to the volume bounds, not
            // the device's original index.
            this._categorizedLogger.Info($"Default index was constrained by {adjustmentName} position map data: " +
                $"Desired index = {desiredDefaultIndex}, Constrained index = {constrainedDefaultIndex}.");
            return true;
        }

        /// <summary>
        /// Takes the largest maximum applied volume and subtracts 10. For example, values 12.5 and
        /// 20.4 give 20 after rounding and a result of 10. Values of 6 or below give 0 or less,
        /// which the caller does not treat as reserve gain.
        /// </summary>
        private int GetDynamicReserveGainValue(DigitalInstrumentValues digitalInstrumentValues)
        {
            var maxAppliedVolumeValue = 0;

            if (!digitalInstrumentValues.TryGetValue(this._customPresetIdProvider.MaximumAppliedVolumeParameter, out var maxAppliedVolumeParam))
            {
                this._categorizedLogger.Debug("Custom preset DIV does not contain the maximum applied volume parameter.");
                return maxAppliedVolumeValue;
            }

            // The value must be a collection of doubles; a value of any other type is reported as
            // the wrong format, and 0 is returned.
            var maxAppliedVolumeList = (maxAppliedVolumeParam as IEnumerable<double>)?.AsReadOnlyList();
            if (maxAppliedVolumeList is null || maxAppliedVolumeList.Count == 0)
            {
                this._categorizedLogger.Debug("Maximum applied volume parameter values were not in the expected format.");
                return maxAppliedVolumeValue;
            }

            // Use a buffer of 10 dB for maximum applied volume offset.
            maxAppliedVolumeValue = Convert.ToInt32(maxAppliedVolumeList.Max(), CultureInfo.InvariantCulture) - 10;

            return maxAppliedVolumeValue;
        }

        /// <summary>
        /// Source index 0 gives the context "Memory1". Names available in the custom slot's context
        /// are mapped to the source context, so only parameters that exist in the custom slot are
        /// copied. The read set also includes the environment's parameters, using Mute when no
        /// environment is given, the optional monitor parameters, and the global volume control
        /// parameters.
        /// </summary>
        private async Task<SourcePresetInformation> GetSourcePresetInformation(int sourcePresetIndex, bool overwriteWithActiveMemoryMonitor, EnvironmentName environmentName = null)
        {
            var sourceMemoryContext = FormattableString.Invariant($"Memory{sourcePresetIndex + 1}");
            var customMemoryContext = FormattableString.Invariant($"Memory{this._customPresetIndex + 1}");
            var activeMemoryContext = this._customPresetIdProvider.ActiveMemoryMonitorContextName;

            // Build list of parameter identifiers to read.
            var availableParameters = this._digitalParameterAccess.AvailableSimpleParameterNames.ToList();

            // Select available parameters from the custom preset (MemoryN + 1), and swap the contexts to the source preset (MemoryN).
            var sourceMemoryParameterIdentifiers = availableParameters
                .Where(x => x.Context == customMemoryContext)
                .Select(x => new ParameterIdentifier(sourceMemoryContext, x.Name));

            // Select available environment-affected parameters from the source preset.
            var environmentMemoryParameterIdentifiers = this._statelessEnvironmentsService.GetParametersToRead(this._hearingAidConfigurationKey, this._repositoryContainer, environmentName ?? EnvironmentName.Mute, sourcePresetIndex);

            // The set keeps one copy of each identifier requested by both the source selection and
            // the environment selection.
            var fullParameterIdentifiersList = sourceMemoryParameterIdentifiers.Union(environmentMemoryParameterIdentifiers).ToHashSet();

            // Stays null unless the monitor overwrite was requested, and is used only in that
            // case.
            HashSet<ParameterIdentifier> activeMemoryMonitorIdentifiers = null;

            if (overwriteWithActiveMemoryMonitor)
            {
                // Select all parameters from ActiveMemoryMonitor.
                activeMemoryMonitorIdentifiers = availableParameters.Where(x => x.Context == activeMemoryContext).ToHashSet();

                fullParameterIdentifiersList.UnionWith(activeMemoryMonitorIdentifiers);
            }

            // Add volume control GlobalState Parameters from FCP
            foreach (var volumeControlIdentifier in this._customPresetIdProvider.GlobalVolumeControlParameters)
            {
                fullParameterIdentifiersList.Add(volumeControlIdentifier);
            }

            // Retrieve digital instrument values.
            var sourcePresetAndActiveMemoryMonitorValues = await this._digitalParameterAccess.ReadValuesAsync(fullParameterIdentifiersList, true, true).ConfigureAwait(false);

            // Later removals and overwrites act on this clone rather than on the collection
            // returned by the read.
            var sourcePresetInstrumentValues = sourcePresetAndActiveMemoryMonitorValues.Clone();

            // Read before the global parameters are removed, so any step size, maximum or minimum
            // identifier among them is still present here.
            var volumeControlTableState = this.GetVolumeControlTableState(sourcePresetInstrumentValues);

            // Don't need to the volume control / Balance Parameters for this instance of custom preset.
            foreach (var globalControlParam in this._customPresetIdProvider.GlobalVolumeControlParameters)
            {
                // The global volume control parameters are read only to build the table state and
                // are kept out of the returned values.
                sourcePresetInstrumentValues.Remove(globalControlParam);
            }

            // Apply ActiveMemory parameters and remove ActiveMemory parameters from the set to be stored in the custom preset.
            if (overwriteWithActiveMemoryMonitor)
            {
                // Monitor values replace their source-context counterparts, and the monitor
                // entries themselves are dropped from the returned values.
                this.UpdateDivWithActiveMemoryMonitorValues(sourcePresetInstrumentValues, activeMemoryMonitorIdentifiers, sourceMemoryContext);
            }

            // Bundles the source index, the adjusted values and the table state that the custom
            // preset methods use next.
            return new SourcePresetInformation(sourcePresetIndex, sourcePresetInstrumentValues, volumeControlTableState);
        }

        /// <summary>
        /// Returns null if the step size, maximum or minimum index is missing; the volume default
        /// index is then constrained by position map alone.
        /// </summary>
        private VolumeControlTableState GetVolumeControlTableState(DigitalInstrumentValues sourcePresetInstrumentValues)
        {
            if (!sourcePresetInstrumentValues.TryGetValue(this._customPresetIdProvider.VolumeControlStepSizeParameter, out var volumeControlStepSizeValue)
                || !sourcePresetInstrumentValues.TryGetValue(this._customPresetIdProvider.VolumeMaxIndexParameter, out var volumeMaxIndexValue)
                || !sourcePresetInstrumentValues.TryGetValue(this._customPresetIdProvider.VolumeMinIndexParameter, out var volumeMinIndexValue))
            {
                this._categorizedLogger.Debug("Could not find the volume control parameters needed to constrain the VolumeDefaultIndex value.");
                return null;
            }

            return new VolumeControlTableState(
                Convert.ToInt32(volumeControlStepSizeValue, CultureInfo.InvariantCulture),
                Convert.ToInt32(volumeMaxIndexValue, CultureInfo.InvariantCulture),
                Convert.ToInt32(volumeMinIndexValue, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// In the first pass, each monitor value found is moved out of the collection, so none
        /// remain to be stored. In the second pass, each moved value overwrites the source-context
        /// parameter of the same name after the prefix is stripped. A value with no such parameter
        /// is logged and discarded.
        /// </summary>
        private void UpdateDivWithActiveMemoryMonitorValues(DigitalInstrumentValues sourcePresetAndActiveMemoryMonitorValues, HashSet<ParameterIdentifier> activeMemoryMonitorIdentifiers, string sourcePresetContextName)
        {
            this._categorizedLogger.Debug("Updating DIV values with {0} values for custom preset context {1}.", this._customPresetIdProvider.ActiveMemoryMonitorContextName, this._customPresetIdProvider.CustomPresetContextName);

            var customActiveMemoryMonitorValues = new DigitalInstrumentValues();
            foreach (var identifier in activeMemoryMonitorIdentifiers)
            {
                if (sourcePresetAndActiveMemoryMonitorValues.TryGetValue(identifier, out var parameterValue))
                {
                    customActiveMemoryMonitorValues.Add(identifier, parameterValue);
                    sourcePresetAndActiveMemoryMonitorValues.Remove(identifier);
                }
            }

            foreach (var activeParameter in customActiveMemoryMonitorValues)
            {
                // The prefix is cut off by length rather than matched, so the identifier's name
                // must start with the active memory context name for this mapping to find
                // anything.
                var activeParameterName = StripActiveMemoryPrefix(activeParameter.Key.Name);

                var sourcePresetParameter = new ParameterIdentifier(sourcePresetContextName, activeParameterName);

                // This monitor value was already removed in the first pass, so skipping it means
                // the value is lost.
                if (!sourcePresetAndActiveMemoryMonitorValues.ContainsKey(sourcePresetParameter))
                {
                    this._categorizedLogger.Debug("Could not find equivalent MemoryN parameter for active memory parameter " + activeParameterName);
                    continue;
                }

                // These strings serve only the debug log below; the value itself is assigned
                // unformatted.
                var oldValue = FormatParameterValueForLogging(sourcePresetAndActiveMemoryMonitorValues[sourcePresetParameter]);
                var newValue = FormatParameterValueForLogging(activeParameter.Value);
                this._categorizedLogger.Debug("Updating parameter {0} in {1} context from: {2} to {3} value: {4}", activeParameterName, sourcePresetContextName, oldValue, this._customPresetIdProvider.ActiveMemoryMonitorContextName, newValue);
                sourcePresetAndActiveMemoryMonitorValues[sourcePresetParameter] = activeParameter.Value;
            }
        }

        // Caution! Doesn't work with all contexts.
        private static string StripActiveMemoryPrefix(string parameterName)
        {
            // The length of "ActiveMemory", which is 12, is the number of leading characters
            // removed from the name.
            var sizeOfString = nameof(ParameterContextType.ActiveMemory).Length;
            return parameterName.Substring(sizeOfString);
        }

        private static string FormatParameterValueForLogging(object parameterValue)
        {
            // Collection items are joined with ", ", with no separator after the last one. For
            // example, 1, 2 and 3 give "1, 2, 3", and an empty collection gives an empty string.
            if (parameterValue is ICollection coll)
            {
                var counter = 0;
                var cutOffPoint = coll.Count - 1;
                var sb = new StringBuilder();
                foreach (var item in coll)
                {
                    sb.Append(item.ToString());
                    if (counter < cutOffPoint)
                    {
                        sb.Append(", ");
                    }

                    counter++;
                }

                return sb.ToString();
            }

            // Any value that is not a collection is logged through its own ToString.
            return parameterValue.ToString();
        }

        #endregion Methods
    }
}
