/*
 * Builds hearing-aid gain targets for one side and preset from the DSL v5 native target. The
 * third-octave input stimulus is fetched per input level and passed to the native target, which
 * returns one spectrum per level. Each spectrum is interpolated onto the DSL full spectrum
 * definition and wrapped as a FittingSpectrum. The result then runs through a fixed chain of
 * correction stages and is converted to the caller's requested view. When a calculation dictionary
 * is supplied, the native result and every later stage that receives it can record intermediate
 * spectra per input level category.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
    public class FourSegmentDslv5FittingFormula : ITargetGenerator
    {
        /// <summary>
        /// Pipeline stages supplied through the constructor; ProcessResults calls them in a fixed
        /// order.
        /// </summary>
        [SubMembersNeedDependencies] private readonly IDslv5NativeTarget _dslv5NativeTarget;
        [SubMembersNeedDependencies] private readonly IFourSegmentHighFrequencyRollOffApplier _highFrequencyRollOffApplier;
        [SubMembersNeedDependencies] private readonly IBinauralCorrectionApplier _binauralCorrectionApplier;
        [SubMembersNeedDependencies] private readonly IInsertionGainNonNegativeCorrector _insertionGainNonNegativeCorrector;
        [SubMembersNeedDependencies] private readonly IFrequencySetConverter _frequencySetConverter;
        [SubMembersNeedDependencies] private readonly ILowFrequencyRuleApplier _lowFrequencyRuleApplier;
        [SubMembersNeedDependencies] private readonly ITargetViewConverter _targetViewConverter;
        [SubMembersNeedDependencies] private readonly ITargetOffsetApplier _targetOffsetApplier;
        /// <summary>
        /// Unlike the fields above, these three are not assigned in the constructor, yet
        /// GenerateTarget and ProcessResults dereference them, so they must be populated before the
        /// first call.
        /// </summary>
        [NeedsDependency] private readonly IAcousticViewConversionService _acousticViewConversionService;
        [NeedsDependency] private readonly IInputStimulusProviderService _inputStimulusProviderService;
        [NeedsDependency] private readonly IEnvironmentsFeature _environmentsFeature;

        public FourSegmentDslv5FittingFormula(IDslv5NativeTarget dslv5NativeTarget,
            IFourSegmentHighFrequencyRollOffApplier highFrequencyRollOffApplier,
            IBinauralCorrectionApplier binauralCorrectionApplier,
            IInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector,
            IFrequencySetConverter frequencySetConverter,
            ILowFrequencyRuleApplier lowFrequencyRuleApplier,
            ITargetOffsetApplier targetOffsetApplier,
            ITargetViewConverter targetViewConverter)
        {
            // Each constructor argument goes through ThrowIfNull, and the value it returns is the
            // one stored.
            _dslv5NativeTarget = dslv5NativeTarget.ThrowIfNull(nameof(dslv5NativeTarget));
            _highFrequencyRollOffApplier = highFrequencyRollOffApplier.ThrowIfNull(nameof(highFrequencyRollOffApplier));
            _binauralCorrectionApplier = binauralCorrectionApplier.ThrowIfNull(nameof(binauralCorrectionApplier));
            _insertionGainNonNegativeCorrector = insertionGainNonNegativeCorrector.ThrowIfNull(nameof(insertionGainNonNegativeCorrector));
            _frequencySetConverter = frequencySetConverter.ThrowIfNull(nameof(frequencySetConverter));
            _lowFrequencyRuleApplier = lowFrequencyRuleApplier.ThrowIfNull(nameof(lowFrequencyRuleApplier));
            _targetOffsetApplier = targetOffsetApplier.ThrowIfNull(nameof(targetOffsetApplier));
            _targetViewConverter = targetViewConverter.ThrowIfNull(nameof(targetViewConverter));
        }

        /// <summary>
        /// This name is passed to the stimulus provider and to several stages as a key, and its
        /// IsLinearFittingFormula flag configures the result Target.
        /// </summary>
        public FittingFormulaName FittingFormulaName => FittingFormulaName.Dslio5Rule;

        public ITarget GenerateTarget(Side side, int presetIndex,
            IReadOnlyList<int> inputLevels, CouplerMode couplerMode,
            LevelUnit levelUnit, InputStimulusType inputStimulusType,
            IPatientData patientData, int binauralCorrection,
            double airBoneGapCorrectionPercentage, Spectrum maxTarget,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            // maxTarget is only used by the final view conversion, but it is checked here so that
            // a null fails before any stimulus or native-target work; the discard keeps only the
            // check.
            _ = maxTarget.ThrowIfNull(nameof(maxTarget));

            var result = new Target(patientData,
                    FittingFormulaName.IsLinearFittingFormula,
                    FittingFormulaName,
                    false);

            // With no input levels the empty Target is returned, and neither the stimulus provider
            // nor the native target is queried.
            if (inputLevels.Any() == false)
            {
                return result;
            }

            var dslFullSpectrumDefinition = TargetExtensions.DslFullSpectrumDefinition;

            // An override environment wins; only when it is null is the preset's environment
            // position looked up by presetIndex.
            bool isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment ?? GetIsNonAcoustic(presetIndex);

            // The positional flag includes the microphone location effect only in acoustic
            // environments. The stimulus type is always Pediatric, whatever inputStimulusType the
            // caller passed. This dictionary is used both as the input reference of every
            // FittingSpectrum and, in non-acoustic environments, as the native-target input.
            IReadOnlyDictionary<int, Spectrum> realEarOneThirdOctaveBandInputStimulus = _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(
                        inputLevels,
                        InputStimulusType.Pediatric,
                        presetIndex,
                        FittingFormulaName,
                        dslFullSpectrumDefinition,
                        !isNonAcousticEnvironment,
                        applyLevelOffsets: true,
                        environmentOverride: environmentOverride);

            IReadOnlyDictionary<int, Spectrum> dslv5FittingTargets;
            // The native target must see stimulus without the microphone location effect. In an
            // acoustic environment the stimulus above includes it, so a second request with the
            // flag off is needed. In a non-acoustic environment the flag above was already false,
            // so that stimulus is reused.
            if (!isNonAcousticEnvironment)
            {
                IReadOnlyDictionary<int, Spectrum> thirdOctaveBandInputStimulus = _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(inputLevels,
                        InputStimulusType.Pediatric,
                        presetIndex,
                        FittingFormulaName,
                        dslFullSpectrumDefinition,
                        includeMicrophoneLocationEffectInInput: false,
                        applyLevelOffsets: true,
                        environmentOverride: environmentOverride);

                dslv5FittingTargets = _dslv5NativeTarget.GenerateTarget(side, thirdOctaveBandInputStimulus, patientData);
            }
            else
            {
                dslv5FittingTargets = _dslv5NativeTarget.GenerateTarget(side, realEarOneThirdOctaveBandInputStimulus, patientData);
            }

            var fittingTargets = new Dictionary<int, FittingSpectrum>();

            // Every native-target level key must also exist in the real-ear stimulus dictionary;
            // the indexer below throws KeyNotFoundException otherwise. Each spectrum is labelled
            // as insertion, Pediatric and SplSpec, whatever couplerMode and levelUnit the caller
            // asked for; conversion to those happens at the end.
            foreach (var fittingTarget in dslv5FittingTargets)
            {
                var fittingSpectrum = new FittingSpectrum(
                    fittingTarget.Value.AdaptWithInterpolation(dslFullSpectrumDefinition),
                    Bandwidth.ThirdOctave,
                    realEarOneThirdOctaveBandInputStimulus[fittingTarget.Key],
                    fittingTarget.Key,
                    CouplerMode.Insertion,
                    InputStimulusType.Pediatric,
                    LevelUnit.SplSpec);

                // The keys come from a dictionary, so Add cannot see a duplicate here.
                fittingTargets.Add(fittingTarget.Key, fittingSpectrum);
            }

            // Calculations are optional; when present, the dictionary must hold an entry for every
            // input level category produced, or the indexer throws.
            if (targetCalculations != null)
            {
                var nativeTargetCalculationName = "Native target";

                foreach (var target in fittingTargets.Values)
                {
                    // The uncorrected native target is recorded before any correction stage runs,
                    // so it can be compared with the later stage results.
                    targetCalculations[target.InputLevelCategory].SetResult(target.GetOutputSpectrum(Bandwidth.ThirdOctave), nativeTargetCalculationName);
                }
            }

            // The corrected targets come back keyed by input level, and the result Target is
            // filled keyed by each spectrum's InputLevelCategory instead.
            var processedResults = ProcessResults(side, presetIndex, couplerMode, levelUnit,
                inputStimulusType, binauralCorrection, airBoneGapCorrectionPercentage,
                maxTarget, fittingTargets, targetCalculations, environmentOverride);

            foreach (var processedResult in processedResults)
            {
                result.Add(processedResult.Value.InputLevelCategory, processedResult.Value);
            }

            return result;
        }

        /// <summary>
        /// presetIndex must be a valid index into FeaturePresets; only reached when no environment
        /// override is given.
        /// </summary>
        private bool GetIsNonAcoustic(int presetIndex) =>
            _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;

        private IReadOnlyDictionary<int, FittingSpectrum> ProcessResults(Side side, int presetIndex, CouplerMode couplerMode,
            LevelUnit levelUnit, InputStimulusType inputStimulusType, int binauralCorrection, double airBoneGapCorrectionPercentage, Spectrum maxTarget,
            IReadOnlyDictionary<int, FittingSpectrum> dslv5FittingTargets, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            // The same acoustic/non-acoustic decision as in GenerateTarget is recomputed here
            // instead of being passed in.
            var isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;

            // Stage order matters, since each stage builds a new dictionary from the previous
            // one's output. The order is binaural correction, frequency set conversion, real-ear
            // insertion gain conversion, high-frequency roll-off, non-negative insertion gain,
            // target offsets, low-frequency rule, then view conversion.
            IReadOnlyDictionary<int, FittingSpectrum> binauralCorrectionAppliedTarget = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(dslv5FittingTargets, binauralCorrection);
            IReadOnlyDictionary<int, FittingSpectrum> frequencySetConvertedTarget = _frequencySetConverter.CreateFrequencySetConvertedTarget(binauralCorrectionAppliedTarget, targetCalculations);

            var realEarConvertedTargets = new Dictionary<int, FittingSpectrum>();
            foreach (var target in frequencySetConvertedTarget)
            {
                // The calculation for each level is found by mapping the level key to its
                // category; it is null when the caller passed no calculations.
                var calculation = targetCalculations != null ? targetCalculations[FittingSpectrum.GetInputLevelCategory(target.Key)] : null;
                // Real-ear conversion is done one level at a time, because the service takes a
                // single spectrum together with that level's calculation.
                realEarConvertedTargets.Add(target.Key, _acousticViewConversionService.ConvertToRealEarInsertionGain(target.Value, FittingFormulaName, isNonAcousticEnvironment, calculation));
            }

            IReadOnlyDictionary<int, FittingSpectrum> highFrequencyRollOffAppliedTarget = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(realEarConvertedTargets, FittingFormulaName, presetIndex, targetCalculations);
            IReadOnlyDictionary<int, FittingSpectrum> insertionGainNonNegativeTarget = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(highFrequencyRollOffAppliedTarget, targetCalculations);
            IReadOnlyDictionary<int, FittingSpectrum> targetOffsetAppliedTarget = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(insertionGainNonNegativeTarget, presetIndex, targetCalculations, environmentOverride);
            IReadOnlyDictionary<int, FittingSpectrum> lowFrequencyRuleAppliedTarget = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(targetOffsetAppliedTarget, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);
            // Only this last stage applies the caller's couplerMode, levelUnit, inputStimulusType
            // and maxTarget, turning the internal insertion/Pediatric/SplSpec spectra into the
            // requested view.
            return _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(lowFrequencyRuleAppliedTarget, couplerMode, levelUnit, inputStimulusType, maxTarget, presetIndex, FittingFormulaName, targetCalculations, environmentOverride);
        }
    }
}
