using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
using PRINOZO.FCP.Parameters.LogicalAccess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    /// <summary>
    /// The different ways ToneEnable and Pre/PostCueEnable are used by firmwares for indicator types:
    ///     <list>
    ///         <item><description>ToneEnable is always present and the dominant enabling mechanism</description></item>
    ///         <item><description>Pre/PostCueEnable may be present, and behaves as follows:</description>
    ///             <list type="bullet">
    ///                 <item><description>If only Pre/PostCueEnable present:
    ///                     <term>Pre/PostCueEnable used as both tone and cue enable (so two output streams active at same time)</term>
    ///                 </description></item>
    ///                 <item><description>If ToneEnable and Pre/PostCueEnable present (may only overlap for some types of indicators):
    ///                     <term>Voice Indicator: ToneEnable doesn't apply, only Pre/PostCueEnable -> two separate streams being played at once but defined separately</term>
    ///                 </description></item>
    ///             </list>
    ///         </item>
    ///     </list>
    /// </summary>
    public class AverageIndicatorDigitalLevelsEstimator : IAverageIndicatorDigitalLevelsEstimator
    {
        private const int IndicatorGroupId = 39;
        private readonly List<ParameterIdentifier> _indicatorLevelParameters;
        private readonly ILogicalParameterAccessAndConfiguration _digitalParameterAccess;
        private readonly ICategorizedLogger _log;
        private readonly IMultiToneParameterMigration _multiToneConverter;
        private readonly IFrequencyAndLevelParameterProvider _frequencyAndLevelProvider;
        private readonly ILogicalFirmwareMetadata _logicalFirmwareMetadata;
        private const string ToneEnableParameter = "ToneEnable";
        private const string IndicatorEnableParameter = "IndicatorEnable";
        private const string PreCueEnableParameter = "PreCueEnable";
        private const string PostCueEnableParameter = "PostCueEnable";
        private const string SpeechLevelParameter = "SpeechLevel";
        private static IReadOnlyCollection<string> PiccoloIndicatorParameterNamesOfInterest => new[]
        {
            FrequencyAndLevelParameterProviderSsi.ToneLevelParameterSuffix,
            FrequencyAndLevelParameterProviderSsi.CueLevelParameterSuffix,
            SpeechLevelParameter,
            IndicatorEnableParameter,
            PreCueEnableParameter,
            PostCueEnableParameter,
            ToneEnableParameter,
            FrequencyAndLevelParameterProviderSsi.MultiToneParameterSuffix,
            FrequencyAndLevelParameterProviderSsi.CueLevelToneSuffix
        };

        /// <summary>
        /// Goes through the firmware's Indicators and calculates the digital level average based on the level values of those Indicators of the same type (doesn't include Tone in multitone indicator averaging) that have the same ToneEnable/[Pre-|Post]CueEnable state.
        /// </summary>
        /// <param name="logicalParameterAccess">Used to access the parameters on the device.</param>
        /// <param name="logger">Provides the logging.</param>
        /// <param name="multiToneConverterOverride">Translates the multi-tone parameters' native digital values to the 'canonical' form, if set. In general, only useful for testing.</param>
        /// <param name="metadataFactoryOverride">Allows the metadata to be explicitly set instead of inferred. In general, only useful for testing. Using this factory will allow both metadata and <see cref="ILogicalParameterAccessAndConfiguration"/> instance to be explicitly set.</param>
        /// <param name="indicatorContextParameterIdProviderOverride">Provides a mechanism for getting indicator parameter identifiers (e.g., for special cases like demo indicators). In general, only useful for testing. If not set, will default to <see cref="FrequencyAndLevelParameterProviderPiccolo"/>.</param>
        public AverageIndicatorDigitalLevelsEstimator(ILogicalParameterAccessAndConfiguration logicalParameterAccess, ICategorizedLogger logger,
            IMultiToneParameterMigration multiToneConverterOverride = null,
            ILogicalParameterDefinitionAndInstantiationFactory metadataFactoryOverride = null,
            IFrequencyAndLevelParameterProvider indicatorContextParameterIdProviderOverride = null)
        {
            _digitalParameterAccess = logicalParameterAccess.ThrowIfNull(nameof(logicalParameterAccess));
            _log = logger.ThrowIfNull(nameof(logger));
            // The metadata factory is built from the access object's own configuration unless a
            // test supplies one, so metadata and parameter access describe the same firmware.
            metadataFactoryOverride ??= new LogicalParameterDefinitionAndInstantiationFactory(logicalParameterAccess.Configuration.FirmwareMetadataProvider, logger);
            var metadataAndInstantiation = metadataFactoryOverride.GetLogicalParameterDefinitionAndInstantiationForInterfaceVersion(logicalParameterAccess.Configuration.LogicalParameterInterfaceVersion);
            _logicalFirmwareMetadata = metadataAndInstantiation.Definition;
            _multiToneConverter = multiToneConverterOverride ?? new MultiToneParameterMigration(metadataAndInstantiation, metadataAndInstantiation, logger);
            _frequencyAndLevelProvider = indicatorContextParameterIdProviderOverride ?? new FrequencyAndLevelParameterProviderPiccolo();

            // BinarySearch below relies on this list being sorted by name; without the OrderBy,
            // contexts could be missed. The sort uses the default string comparer, while the
            // parameter names themselves are matched ignoring case.
            var indicatorContexts = _logicalFirmwareMetadata.Contexts.Where(x => x.Groups.ContainsKey(IndicatorGroupId)).OrderBy(x => x.Name).Select(x => x.Name).ToList();
            // Keeps only parameters whose name is one of the names of interest, ignoring case, and
            // whose context has the indicator group, so every indicator's levels and enable flags
            // come back in one read.
            _indicatorLevelParameters = logicalParameterAccess.AvailableSimpleParameterNames.Where(x => PiccoloIndicatorParameterNamesOfInterest.Any(name => name.Equals(x.Name, StringComparison.OrdinalIgnoreCase)) && indicatorContexts.BinarySearch(x.Context) >= 0).ToList();
            // These tone parameters are added whatever their context, so one read also covers what
            // the multi-tone conversion needs.
            _indicatorLevelParameters.AddRange(new[]
            {
                _frequencyAndLevelProvider.ToneFrequencyParameterIdentifier,
                _frequencyAndLevelProvider.ToneChannelIndexParameterIdentifier,
                _frequencyAndLevelProvider.ToneEnvelopeIndexParameterIdentifier,
                _frequencyAndLevelProvider.PreCueToneIndexParameter,
                _frequencyAndLevelProvider.PostCueToneIndexParameter,
                _frequencyAndLevelProvider.PreCueToneCountParameter,
                _frequencyAndLevelProvider.PostCueToneCountParameter
            });
        }

        /// <summary>
        /// Throws if the context is not in the indicator group, and returns null when no similar
        /// enabled indicator exists.
        /// </summary>
        public async Task<DigitalInstrumentValues> GetAverageDigitalValuesOfSimilarEnabledIndicatorsAsync(ILogicalParameterContext indicatorContextToEstimateLevelsFor, bool excludeProgramChangedIndicatorsFromAverage = true)
        {
            indicatorContextToEstimateLevelsFor.ThrowIfNull(nameof(indicatorContextToEstimateLevelsFor));

            if (!indicatorContextToEstimateLevelsFor.Groups.ContainsKey(IndicatorGroupId))
            {
                _log.Error($"Context {indicatorContextToEstimateLevelsFor.Name} is not an indicator context.");
                throw new InvalidOperationException($"Context {indicatorContextToEstimateLevelsFor.Name} is not an indicator context.");
            }

            var contextName = indicatorContextToEstimateLevelsFor.Name;
            // One read fetches every indicator parameter; all later lookups work on this snapshot,
            // not on the device.
            var values = await _digitalParameterAccess.ReadValuesAsync(_indicatorLevelParameters).ConfigureAwait(false);
            // Multi-tone values are split into native level values so they can be averaged like
            // plain numbers. The original multi-tone holders are then swapped out for the
            // converted entries, so the same data is never present twice.
            var (nativeConvertedMtParameters, mtParameterHoldersFromOriginals) = _multiToneConverter.GetNativeDigitalInstrumentValuesFromMultiTones(values);
            values = values.Except(mtParameterHoldersFromOriginals);
            values.AddRange(nativeConvertedMtParameters);

            // Pre/PostCueEnable may be absent for some firmwares; an absent flag counts as not set.
            bool IsOptionalFlagSet(string context, string parameterName)
            {
                var id = new ParameterIdentifier(context, parameterName);
                return _indicatorLevelParameters.Contains(id) && values[id] is true;
            }

            // Pre- and post-cue count as one cue state; either one being set marks the indicator
            // as cue enabled.
            var indicatorIsCueEnabled = IsOptionalFlagSet(contextName, PreCueEnableParameter) || IsOptionalFlagSet(contextName, PostCueEnableParameter);
            var indicatorIsToneEnabled = (bool) values[new ParameterIdentifier(contextName, ToneEnableParameter)];
            // An indicator without ToneEnable is treated as a voice indicator, even if it is
            // disabled outright.
            var isVoiceIndicatorType = !indicatorIsToneEnabled;
            _log.Info($"Searching for similar enabled indicators to {contextName}; Cue Enabled: {indicatorIsCueEnabled}, Voice Indicator: {isVoiceIndicatorType}");

            // The target indicator is left out of its own average. The context of the tone channel
            // index is also left out, because it holds shared tone data and is not an indicator.
            var indicatorContextNamesToCheck = _indicatorLevelParameters.Select(x => x.Context).Distinct().Where(x => !x.Equals(contextName, StringComparison.OrdinalIgnoreCase) && !x.Equals(_frequencyAndLevelProvider.ToneChannelIndexParameterIdentifier.Context, StringComparison.OrdinalIgnoreCase)).ToList();
            if (excludeProgramChangedIndicatorsFromAverage)
            {
                // Contexts with ids 29 to 33 are dropped when the flag is set. These are the
                // contexts treated as program changed.
                var memoryChangedContextNames = _logicalFirmwareMetadata.Contexts.Where(x => x.Id >= 29 && x.Id <= 33).Select(x => x.Name).ToHashSet();
                indicatorContextNamesToCheck = indicatorContextNamesToCheck.Where(x => !memoryChangedContextNames.Contains(x)).AsList();
            }

            var speechLevels = new List<double>(indicatorContextNamesToCheck.Count);
            var cueLevels = new List<double>(indicatorContextNamesToCheck.Count);
            var toneLevels = new List<double>(indicatorContextNamesToCheck.Count);

            // Only enabled indicators with the same cue state and the same voice or tone state
            // count. Each match adds one entry to all three lists, so the lists stay the same
            // length.
            foreach (var indicatorContext in indicatorContextNamesToCheck)
                if ((bool) values[new ParameterIdentifier(indicatorContext, IndicatorEnableParameter)])
                {
                    var indicatorIsCueEnabledForIndicator = IsOptionalFlagSet(indicatorContext, PreCueEnableParameter) || IsOptionalFlagSet(indicatorContext, PostCueEnableParameter);
                    var indicatorIsToneEnabledForIndicator = (bool) values[new ParameterIdentifier(indicatorContext, ToneEnableParameter)];
                    var isVoiceIndicatorTypeForIndicator = !indicatorIsToneEnabledForIndicator;
                    if (indicatorIsCueEnabledForIndicator == indicatorIsCueEnabled && isVoiceIndicatorTypeForIndicator == isVoiceIndicatorType)
                    {
                        // Values are read with the invariant culture, so the result does not
                        // depend on the machine's locale.
                        speechLevels.Add(Convert.ToDouble(values[new ParameterIdentifier(indicatorContext, SpeechLevelParameter)], CultureInfo.InvariantCulture));
                        cueLevels.Add(Convert.ToDouble(values[new ParameterIdentifier(indicatorContext, FrequencyAndLevelParameterProviderSsi.CueLevelParameterSuffix)], CultureInfo.InvariantCulture));
                        toneLevels.Add(Convert.ToDouble(values[new ParameterIdentifier(indicatorContext, FrequencyAndLevelParameterProviderSsi.ToneLevelParameterSuffix)], CultureInfo.InvariantCulture));
                    }
                }

            // If no indicator matched, there is nothing to average, and the caller gets null
            // rather than an exception.
            if (speechLevels.Count == 0)
            {
                _log.Warn("No enabled similar indicators to " + contextName + " could be identified. An average can't be calculated for the digital level values for this indicator.");
                return null;
            }

            // Worked example: two matching indicators with speech levels -20 and -30 give a speech
            // average of -25.
            var speechLevelAverage = speechLevels.Average();
            var cueLevelAverage = cueLevels.Average();
            var toneLevelAverage = toneLevels.Average();

            _log.Info($"Average level values for {contextName} (this does not reflect whether ToneEnable or Pre/PostCueEnable are set for this indicator) - Speech level: {speechLevelAverage}, Cue level: {cueLevelAverage}, Tone level: {toneLevelAverage}");

            // The averages overwrite the target's own values in the snapshot, so the conversion
            // back to multi-tones uses them.
            values[new ParameterIdentifier(contextName, SpeechLevelParameter)] = speechLevelAverage;
            values[new ParameterIdentifier(contextName, FrequencyAndLevelParameterProviderSsi.CueLevelParameterSuffix)] = cueLevelAverage;
            values[new ParameterIdentifier(contextName, FrequencyAndLevelParameterProviderSsi.ToneLevelParameterSuffix)] = toneLevelAverage;

            var convertedNativeValues = _multiToneConverter.CreateMultiTonesFromNativeDigitalInstrumentValues(values, _frequencyAndLevelProvider);

            // Only the target context and the shared tone channel context are returned; every
            // other indicator's values are dropped.
            return new DigitalInstrumentValues(convertedNativeValues.Where(x => x.Key.Context == contextName || x.Key.Context == _frequencyAndLevelProvider.ToneChannelIndexParameterIdentifier.Context));
        }
    }
}
