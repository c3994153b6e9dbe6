/*
 * Produces input stimulus spectra for the real-ear model. A base spectrum is chosen by stimulus
 * type and fitting formula: music or LTASS tables, or a flat level. A non-acoustic filter is added
 * when the environment is non-acoustic, and the microphone location effect is added when
 * requested. Public overloads either resolve the environment from an environments-feature preset
 * or take it directly, fix the bandwidth, and then call one of two internal methods.
 * GetInputStimuliInternal handles a set of levels and may move the soft level by an offset from
 * the injected provider. GetInputStimulusInternal builds a single spectrum.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider.Implementation
{
    public class InputStimulusProviderService : IInputStimulusProviderService, ISoftLevelOffsetProvider
    {
        /// <summary>
        /// None of the three dependency-marked fields is set by the constructor.
        /// GetInputStimulusInternal and GetInputAtDesiredLevel read them, so they must be filled
        /// before any stimulus is requested.
        /// </summary>
        [NeedsDependencyAttribute]
        private readonly IAcousticViewConversionDataProvider _acousticViewConversionDataProvider;
        [NeedsDependencyAttribute]
        private readonly IInputStimulusDataProvider _inputStimulusDataProvider;
        [NeedsDependencyAttribute]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly IEnvironmentsFeature _environmentsFeature;
        /// <summary>
        /// The same provider is used for filtering levels in GetInputStimuliInternal and is exposed
        /// through GetSoftLevelOffset.
        /// </summary>
        private readonly ISoftLevelOffsetProvider _softLevelOffsetProvider;


        public InputStimulusProviderService(IEnvironmentsFeature environmentsFeature, IHearingAidConfiguration hearingAidConfiguration, ISoftLevelOffsetProvider softLevelOffsetProvider)
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _softLevelOffsetProvider = softLevelOffsetProvider.ThrowIfNull(nameof(softLevelOffsetProvider));
        }


        /// <summary>
        /// Uses the NALR formula, the Normal environment and the microphone location effect for a
        /// single level, with no soft-level filtering. The output definition is used both to shape
        /// the base spectrum and to adapt the microphone effect.
        /// </summary>
        public Spectrum GetAcousticInputStimulus(int inputLevel, 
            InputStimulusType inputStimulusType, 
            SpectrumDefinition outputSpectrumDefinition,
            Bandwidth bandwidth)
        {
            return GetInputStimulusInternal(
                inputLevel, 
                inputStimulusType,
                FittingFormulaName.Nalr,
                EnvironmentName.Normal,
                bandwidth,
                outputSpectrumDefinition,
                true);
        }

        public IReadOnlyDictionary<int, Spectrum> GetInputStimulus(IReadOnlyList<int> inputLevels, 
            InputStimulusType inputStimulusType,
            int presetIndex,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            Bandwidth bandwidth,
            bool includeMicrophoneLocationEffectInInput,
            bool skipInputLevelFiltering=false)
        {
            // The environment is the Position of the preset's environment, so a different preset
            // index can select a different environment.
            var environment = _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
            // Level offsets are always applied here. The caller controls only whether filtering is
            // skipped.
            return GetInputStimuliInternal(
                inputLevels,
                inputStimulusType,
                environment,
                fittingFormula,
                outputSpectrumDefinition,
                bandwidth,
                includeMicrophoneLocationEffectInInput,
                true, skipInputLevelFiltering);
        }

        public IReadOnlyDictionary<int, Spectrum> GetInputStimulus(IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            EnvironmentName environment,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            Bandwidth bandwidth,
            bool includeMicrophoneLocationEffectInInput,
            bool skipInputLevelFiltering=false)
        {

            return GetInputStimuliInternal(
                inputLevels,
                inputStimulusType,
                environment,
                fittingFormula,
                outputSpectrumDefinition,
                bandwidth,
                includeMicrophoneLocationEffectInInput,
                true, skipInputLevelFiltering);
        }

        public IReadOnlyDictionary<int, Spectrum> GetThirdOctaveBandwidthInputStimulus(
            IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            int presetIndex,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            bool applyLevelOffsets = true,
            EnvironmentName environmentOverride = null)
        {
            // Same as the overload below, with the microphone location effect always included.
            return GetThirdOctaveBandwidthInputStimulus(inputLevels, inputStimulusType, presetIndex, fittingFormula, outputSpectrumDefinition, includeMicrophoneLocationEffectInInput: true, applyLevelOffsets: applyLevelOffsets, environmentOverride: environmentOverride);
        }

        public IReadOnlyDictionary<int, Spectrum> GetThirdOctaveBandwidthInputStimulus(
            IReadOnlyList<int> inputLevels, 
            InputStimulusType inputStimulusType, 
            int presetIndex, 
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition, 
            bool includeMicrophoneLocationEffectInInput, 
            bool applyLevelOffsets = true,
            EnvironmentName environmentOverride = null)
        {
            // The index is checked even when environmentOverride is supplied, so a negative index
            // throws in both cases.
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            var environment = environmentOverride ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
            // skipInputLevelFiltering is left at false, so the third-octave overloads always keep
            // only the first soft level and may shift it.
            return GetInputStimuliInternal(
                inputLevels, 
                inputStimulusType, 
                environment,
                fittingFormula, 
                outputSpectrumDefinition,
                bandwidth: Bandwidth.ThirdOctave,
                includeMicrophoneLocationEffectInInput: includeMicrophoneLocationEffectInInput, 
                applyLevelOffsets: applyLevelOffsets);
        }

        public IReadOnlyDictionary<int, Spectrum> GetThirdOctaveBandwidthInputStimulus(
            IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            EnvironmentName environment,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            bool includeMicrophoneLocationEffectInInput,
            bool applyLevelOffsets=true)
        {
            return GetInputStimuliInternal(
                inputLevels,
                inputStimulusType,
                environment,
                fittingFormula,
                outputSpectrumDefinition,
                bandwidth: Bandwidth.ThirdOctave,
                includeMicrophoneLocationEffectInInput: includeMicrophoneLocationEffectInInput,
                applyLevelOffsets: applyLevelOffsets);
        }

        /// <summary>
        /// Because rawInputStimulus is passed as the custom stimulus, GetInputAtDesiredLevel is
        /// never called. The default stimulus type and the HundredHz bandwidth therefore have no
        /// effect, and inputLevel is only checked to be non-negative. The raw stimulus's own
        /// definition is used to adapt the microphone effect.
        /// </summary>
        public Spectrum GetCustomInputStimulus(int inputLevel, 
            Spectrum rawInputStimulus,
            int presetIndex,
            FittingFormulaName fittingFormula)
        {
            var environment = _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
            return GetInputStimulusInternal(
                inputLevel, 
                default(InputStimulusType), 
                fittingFormula,
                environment,
                Bandwidth.HundredHz,
                rawInputStimulus.Definition, 
                true, rawInputStimulus);
        }

        public Spectrum GetCustomInputStimulus(int inputLevel,
            Spectrum rawInputStimulus,
            EnvironmentName environment,
            FittingFormulaName fittingFormula)
        {
            // InputStimulusType.Speech is not used here either, since the custom stimulus replaces
            // the base spectrum.
            return GetInputStimulusInternal(
                inputLevel,
                InputStimulusType.Speech,
                fittingFormula,
                environment,
                Bandwidth.HundredHz,
                rawInputStimulus.Definition,
                true, rawInputStimulus);
        }

        /// <summary>
        /// Returns a dictionary keyed by the level each spectrum was built for. When filtering is
        /// active, this key can be the shifted soft level rather than the caller's value, so
        /// callers looking up the soft entry must add the offset.
        /// </summary>
        private IReadOnlyDictionary<int, Spectrum> GetInputStimuliInternal(IReadOnlyList<int> inputLevels, 
            InputStimulusType inputStimulusType, 
            EnvironmentName environment,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            Bandwidth bandwidth,
            bool includeMicrophoneLocationEffectInInput,
            bool applyLevelOffsets,
            bool skipInputLevelFiltering=false
            )
        {
            // Duplicate levels are rejected up front. Without this check, skipInputLevelFiltering
            // would let ret.Add throw on a repeated key.
            inputLevels.ThrowIfNull(nameof(inputLevels)).ThrowIfHasDuplicate(nameof(inputLevels));
            var ret = new Dictionary<int, Spectrum>();
            // An empty level list yields an empty dictionary, not an error.
            if (!inputLevels.Any())
            {
                return ret;
            }

            List<int> keys;
            if (skipInputLevelFiltering)
            {
                keys = inputLevels.AsList();
            } else {
                // FirstOrDefault returns 0 when no level matches, so 0 stands for "no soft level",
                // and a real level of 0 cannot be told apart from a missing one.
                var soft = inputLevels.FirstOrDefault(level => FittingSpectrum.GetInputLevelCategory(level) == InputLevelCategory.Soft);
                var conv = inputLevels.FirstOrDefault(level => FittingSpectrum.GetInputLevelCategory(level) == InputLevelCategory.Moderate);
                var loud = inputLevels.FirstOrDefault(level => FittingSpectrum.GetInputLevelCategory(level) == InputLevelCategory.Loud);
                var veryloud = inputLevels.FirstOrDefault(level => FittingSpectrum.GetInputLevelCategory(level) == InputLevelCategory.Max);

                // For example, with levels 50 and 65 where 50 classifies as Soft and 65 as
                // Moderate, and an offset of 5, the offset applies only if 55 still classifies as
                // Soft and 65 − 50 = 15 > 5. The keys then become 55 followed by 65.
                var softOffset = GetSoftLevelOffset(environment);
                // The offset is not applied when a second level exists but no moderate level is
                // present, or when the moderate level is within 5 of the soft one.
                var shouldApplySoftOffset = soft != 0
                    && FittingSpectrum.GetInputLevelCategory(soft + softOffset) == InputLevelCategory.Soft
                    && (inputLevels.Count == 1 || (conv != 0 && conv - soft > 5));

                // With applyLevelOffsets false, the soft level is kept at its original value even
                // if the other conditions hold.
                var offset = applyLevelOffsets && shouldApplySoftOffset ? softOffset : 0;

                // Only the first soft level survives. Any further soft levels are dropped, and
                // non-soft levels keep their original order.
                var notSoft = inputLevels.Where(level => FittingSpectrum.GetInputLevelCategory(level) != InputLevelCategory.Soft).ToList();

                // The shifted soft key is either the original soft level or a level verified to
                // still be Soft. It can therefore never equal a non-soft key, so the Add calls
                // below cannot collide.
                keys = soft == 0 ? new List<int>() : new List<int> { soft + offset };
                keys.AddRange(notSoft);
            }
            


            foreach (var key in keys)
            {
                // The key itself is the level used, so a shifted soft level produces a spectrum at
                // the shifted level.
                ret.Add(key, GetInputStimulusInternal(key, inputStimulusType, fittingFormula, environment,
                    bandwidth, outputSpectrumDefinition, includeMicrophoneLocationEffectInInput));
            }

            return ret;
        }

        private Spectrum GetInputStimulusInternal(int inputLevel, 
            InputStimulusType inputStimulusType, 
            FittingFormulaName fittingFormula,
            EnvironmentName environmentName,
            Bandwidth bandwidth,
            SpectrumDefinition inputSpectrumDefinition,
            bool includeMicrophoneLocationEffectInInput, 
            Spectrum customizedInputStimulus=null)
        {
            // Negative levels throw before any table lookup.
            inputLevel.ThrowIfNegative(nameof(inputLevel));
            
            // A custom stimulus replaces the generated base spectrum entirely. The level, type,
            // formula and bandwidth then only matter for the check above.
            var inputStimulus = customizedInputStimulus ?? GetInputAtDesiredLevel(
                inputLevel,
                inputStimulusType,
                fittingFormula,
                bandwidth,
                inputSpectrumDefinition);

            // The filter is adapted to the stimulus's own definition by linear interpolation, so
            // the two spectra line up point by point before they are added.
            if (environmentName.IsNonAcousticEnvironment)
            {
                var filter = _inputStimulusDataProvider.GetNonAcousticInputFilter(environmentName);
                var nonAcousticFilter = filter.AdaptWithInterpolation(inputStimulus.Definition, InterpolationAlgorithm.Linear);

                inputStimulus += nonAcousticFilter;
            }

            // Callers that pass false receive the spectrum without the microphone location effect,
            // which depends on fit depth and hearing aid configuration.
            if (!includeMicrophoneLocationEffectInInput)
                return inputStimulus;

            // The effect is adapted to inputSpectrumDefinition rather than to
            // inputStimulus.Definition. For custom stimuli these are the same, because the caller
            // passes rawInputStimulus.Definition.
            var meLoc = _acousticViewConversionDataProvider
                .GetMicrophoneLocationEffect(_acousticOptionsFeature.GetFitDepth(), _hearingAidConfiguration)
                .AdaptWithInterpolation(inputSpectrumDefinition, InterpolationAlgorithm.Linear);

            return inputStimulus + meLoc;
        }

        private Spectrum GetInputAtDesiredLevel(int inputLevel, InputStimulusType inputStimulusType, FittingFormulaName fittingFormula,
            Bandwidth bandwidth, SpectrumDefinition outputDefinition)
        {
            // Music overrides LTASS only for speech stimuli. Music with any other stimulus type
            // gets the flat spectrum below.
            if (fittingFormula == FittingFormulaName.Music && inputStimulusType == InputStimulusType.Speech)
            {
                // Any bandwidth other than ThirdOctave, including HundredHz, selects the 100 Hz
                // table. The table result is then interpolated onto the requested definition.
                return bandwidth != Bandwidth.ThirdOctave 
                    ? _inputStimulusDataProvider.GetMusicSpectrum100HzBandwidthAtLevel(inputLevel).AdaptWithInterpolation(outputDefinition, InterpolationAlgorithm.Linear)
                    : _inputStimulusDataProvider.GetMusicSpectrumThirdOctaveBandwidthAtLevel(inputLevel).AdaptWithInterpolation(outputDefinition, InterpolationAlgorithm.Linear);
            }

            if (inputStimulusType == InputStimulusType.Speech)
                return bandwidth != Bandwidth.ThirdOctave
                    ? _inputStimulusDataProvider.GetLtass100HzBandwidthAtLevel(inputLevel).AdaptWithInterpolation(outputDefinition, InterpolationAlgorithm.Linear)
                    : _inputStimulusDataProvider.GetLtassThirdOctaveBandwidthAtLevel(inputLevel).AdaptWithInterpolation(outputDefinition, InterpolationAlgorithm.Linear);

            // For non-speech stimuli every point equals the input level. For example, level 65 on
            // a three-point definition gives 65, 65, 65.
            return new Spectrum(Enumerable.Repeat((double)inputLevel, outputDefinition.Count), outputDefinition);
        }

        /// <summary>
        /// Exposes the injected strategy so that other components see the same offset this service
        /// uses for filtering.
        /// </summary>
        public int GetSoftLevelOffset(EnvironmentName environment)
        {
            return _softLevelOffsetProvider.GetSoftLevelOffset(environment);
        }
    }
}
