/*
 * Builds a per-input-level gain target for one ear. It first fetches third-octave noise stimuli
 * for the requested levels and generates two native targets from them. Those are combined into an
 * eStat native target, and each level is wrapped as a third-octave FittingSpectrum carrying its
 * stimulus. The result then passes through a fixed chain of correction components, where each step
 * consumes the previous step's output. The final spectra are added to a Target keyed by input
 * level category. An optional targetCalculations dictionary receives named intermediate spectra
 * along the way. Passing null for it skips all recording.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
    /// <summary>
    /// Implements ITargetGenerator by composing injected target and correction components. It holds
    /// no mutable state of its own, so repeated GenerateTarget calls only depend on the injected
    /// components.
    /// </summary>
    public class FourSegmentEstat2Point0FittingFormula : ITargetGenerator
    {
        /// <summary>
        /// Fields marked with SubMembersNeedDependencies or NeedsDependency carry framework
        /// attributes. The constructor still assigns and null-checks every field except the two
        /// NeedsDependency fields.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly INalNonLinearNativeTarget _nalNonLinearTarget;
        [SubMembersNeedDependencies]
        private readonly INalrNativeTarget _nalrNativeTarget;
        private readonly IEstatNativeTarget _estatNativeTarget;
        [SubMembersNeedDependencies]
        private readonly ITargetVentInteractionMinimizer _targetVentInteractionMinimizer;
        [SubMembersNeedDependencies]
        private readonly IAirBoneGapCorrector _airBoneGapCorrector;
        [SubMembersNeedDependencies]
        private readonly IFourSegmentHighFrequencyRollOffApplier _highFrequencyRollOffApplier;
        [SubMembersNeedDependencies]
        private readonly IBinauralCorrectionApplier _binauralCorrectionApplier;
        [SubMembersNeedDependencies]
        private readonly IInsertionGainNonNegativeCorrector _insertionGainNonNegativeCorrector;
        [SubMembersNeedDependencies]
        private readonly IFrequencySetConverter _frequencySetConverter;
        [SubMembersNeedDependencies]
        private readonly ICompressionLimiter _compressionLimiter;
        [SubMembersNeedDependencies]
        private readonly IZenrovioFittingFormulaOffsetApplier _estatOffsetApplier;
        [SubMembersNeedDependencies]
        private readonly ILowFrequencyRuleApplier _lowFrequencyRuleApplier;
        private readonly ITargetOverlapCorrector _targetOverlapCorrector;
        [SubMembersNeedDependencies]
        private readonly ITargetViewConverter _targetViewConverter;
        [SubMembersNeedDependencies]
        private readonly ITargetOffsetApplier _targetOffsetApplier;
        private readonly IGainThresholdLimiter _gainThresholdLimiter;
        /// <summary>
        /// Neither this field nor _environmentsFeature is assigned in the constructor.
        /// GetInputStimuli reads both, so they must be populated before GenerateTarget reaches a
        /// non-empty input level list.
        /// </summary>
        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Every component argument goes through ThrowIfNull, so a missing component fails here
        /// rather than partway through a pipeline run. fittingFormulaName is stored unchecked and
        /// is later passed to most pipeline steps.
        /// </summary>
        public FourSegmentEstat2Point0FittingFormula(INalNonLinearNativeTarget nalNonLinearTarget,
                                                     INalrNativeTarget nalrNativeTarget,
                                                     IEstatNativeTarget estatNativeTarget,
                                                     ITargetVentInteractionMinimizer targetVentInteractionMinimizer,
                                                     IAirBoneGapCorrector airBoneGapCorrector,
                                                     IFourSegmentHighFrequencyRollOffApplier highFrequencyRollOffApplier,
                                                     IBinauralCorrectionApplier binauralCorrectionApplier,
                                                     IInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector,
                                                     IFrequencySetConverter frequencySetConverter,
                                                     ILowFrequencyRuleApplier lowFrequencyRuleApplier,
                                                     IZenrovioFittingFormulaOffsetApplier estatOffsetApplier,
                                                     ICompressionLimiter compressionLimiter,
                                                     ITargetOverlapCorrector targetOverlapCorrector,
                                                     ITargetOffsetApplier targetOffsetApplier,
                                                     ITargetViewConverter targetViewConverter,
                                                     IGainThresholdLimiter gainThresholdLimiter,
                                                     FittingFormulaName fittingFormulaName)
        {
            _nalNonLinearTarget = nalNonLinearTarget.ThrowIfNull("nalNonLinearTarget");
            _nalrNativeTarget = nalrNativeTarget.ThrowIfNull("nalrNativeTarget");
            _estatNativeTarget = estatNativeTarget.ThrowIfNull("estatNativeTarget");
            _targetVentInteractionMinimizer = targetVentInteractionMinimizer.ThrowIfNull("targetVentInteractionMinimizer");
            _airBoneGapCorrector = airBoneGapCorrector.ThrowIfNull("airBoneGapCorrector");
            _highFrequencyRollOffApplier = highFrequencyRollOffApplier.ThrowIfNull("highFrequencyRollOffApplier");
            _binauralCorrectionApplier = binauralCorrectionApplier.ThrowIfNull("binauralCorrectionApplier");
            _insertionGainNonNegativeCorrector = insertionGainNonNegativeCorrector.ThrowIfNull("insertionGainNonNegativeCorrector");
            _frequencySetConverter = frequencySetConverter.ThrowIfNull("frequencySetConverter");
            _lowFrequencyRuleApplier = lowFrequencyRuleApplier.ThrowIfNull("lowFrequencyRuleApplier");
            _estatOffsetApplier = estatOffsetApplier.ThrowIfNull("estatOffsetApplier");
            _compressionLimiter = compressionLimiter.ThrowIfNull("compressionLimiter");
            _targetOverlapCorrector = targetOverlapCorrector.ThrowIfNull("targetOverlapCorrector");
            _targetOffsetApplier = targetOffsetApplier.ThrowIfNull("targetOffsetApplier");
            _targetViewConverter = targetViewConverter.ThrowIfNull("targetViewConverter");
            _gainThresholdLimiter = gainThresholdLimiter.ThrowIfNull("gainThresholdLimiter");
            FittingFormulaName = fittingFormulaName;
        }

        public FittingFormulaName FittingFormulaName { get; }

        /// <summary>
        /// inputStimulusType only reaches the final view conversion, because the stimuli themselves
        /// are always requested as noise in GetInputStimuli. binauralCorrection and
        /// airBoneGapCorrectionPercentage are each consumed by a single step.
        /// </summary>
        public ITarget GenerateTarget(Common.ComponentFramework.Data.Side side,
                                                   int presetIndex,
                                                   IReadOnlyList<int> inputLevels,
                                                   CouplerMode couplerMode,
                                                   LevelUnit levelUnit,
                                                   InputStimulusType inputStimulusType,
                                                   IPatientData patientData,
                                                   int binauralCorrection,
                                                   double airBoneGapCorrectionPercentage,
                                                   Common.ComponentFramework.Data.Spectrum maxTarget,
                                                   IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
                                                   EnvironmentName environmentOverride = null)
        {
            // Only maxTarget is validated up front; it is used solely by the view conversion at
            // the end of ProcessTargetResults.
            maxTarget.ThrowIfNull(nameof(maxTarget));
            // The Target is created before the empty check so that an empty level list still
            // returns a Target with patient data and formula name, but no spectra.
            var target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, FittingFormulaName);
           
            // With no input levels, no stimuli are fetched and no components are called.
            if (!inputLevels.Any())
            {
                return target;
            }

            // The level set used from here on comes from the stimulus dictionary's keys, not from
            // inputLevels directly. The later lookup inputStimuli[spectrum.Key] relies on the
            // eStat native target using only these keys.
            var inputStimuli = GetInputStimuli(presetIndex, inputLevels, environmentOverride);
            var inputLevelSet = inputStimuli.Keys.AsReadOnlyList();

            // Results are keyed by input level. For recording, each level is mapped to its
            // InputLevelCategory, so targetCalculations must already hold an entry for every
            // category produced, or the indexer throws.
            var nl1Target = _nalNonLinearTarget.GenerateTarget(side, inputLevelSet, patientData);
            if (targetCalculations != null)
            {
                const string name = "NL1 target";
                foreach (var spectrum in nl1Target)
                {
                    targetCalculations[FittingSpectrum.GetInputLevelCategory(spectrum.Key)].SetResult(spectrum.Value, name);
                }
            }

            // Unlike the call above, this one does not take patientData.
            var nalrTarget = _nalrNativeTarget.GenerateTarget(side, inputLevelSet);
            if (targetCalculations != null)
            {
                const string name = "Nalr target";
                foreach (var spectrum in nalrTarget)
                {
                    targetCalculations[FittingSpectrum.GetInputLevelCategory(spectrum.Key)].SetResult(spectrum.Value, name);
                }
            }

            // The eStat native target is derived from both native targets for the same level set,
            // so both must have been generated first.
            var estatNativeTargets = _estatNativeTarget.GenerateTarget(inputLevelSet, nl1Target, nalrTarget);
            var estatFittingTargets = new Dictionary<int, FittingSpectrum>();
            foreach (var spectrum in estatNativeTargets)
            {
                // Each level's native spectrum becomes a third-octave FittingSpectrum paired with
                // that level's stimulus. Add cannot meet a duplicate key here because the source
                // keys come from a dictionary.
                var fittingSpectrum = new FittingSpectrum(spectrum.Value, Bandwidth.ThirdOctave, inputStimuli[spectrum.Key], spectrum.Key);
                estatFittingTargets.Add(spectrum.Key, fittingSpectrum);
            }

            if (targetCalculations != null)
            {
                const string name = "eStat Native target";
                foreach (var spectrum in estatFittingTargets.Values)
                {
                    // This stage is recorded as the FittingSpectrum's third-octave output
                    // spectrum, whereas the two native stages above are recorded as raw values.
                    // The category comes from the spectrum itself rather than from
                    // FittingSpectrum.GetInputLevelCategory.
                    targetCalculations[spectrum.InputLevelCategory].SetResult(spectrum.GetOutputSpectrum(Bandwidth.ThirdOctave), name);
                }
            }

            // All remaining shaping happens in ProcessTargetResults, which returns spectra still
            // keyed by input level.
            var targetResults = ProcessTargetResults(side, presetIndex, couplerMode, levelUnit, inputStimulusType, binauralCorrection, airBoneGapCorrectionPercentage, maxTarget, estatFittingTargets, targetCalculations, environmentOverride);
            foreach (var spectrum in targetResults)
            {
                // The final Target is keyed by input level category rather than by level, using
                // the category stored on each processed spectrum.
                target.Add(spectrum.Value.InputLevelCategory, spectrum.Value);
            }

            return target;
        }

        /// <summary>
        /// An environment override takes precedence. Otherwise the environment position of the
        /// preset at presetIndex decides whether the environment is non-acoustic. Stimuli use the
        /// frequency converter's output definition, so they share the frequency set that later
        /// steps convert to.
        /// </summary>
        private IReadOnlyDictionary<int,Common.ComponentFramework.Data.Spectrum> GetInputStimuli(int presetIndex, IReadOnlyList<int> inputLevels, EnvironmentName environmentOverride = null)
        {
            // For example, with no override and a preset whose position is non-acoustic, this is
            // true and the stimulus service receives false for the negated flag below.
            var nonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;
            return _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(inputLevels, InputStimulusType.Noise, presetIndex, FittingFormulaName, _frequencySetConverter.OutputDefinition, !nonAcousticEnvironment, true, environmentOverride);
        }

        /// <summary>
        /// Applies the corrections in a fixed sequence, where each call takes the previous call's
        /// result as input. Reordering the calls therefore changes the final target, and each step
        /// that receives targetCalculations may record its own stage.
        /// </summary>
        private IReadOnlyDictionary<int, FittingSpectrum> ProcessTargetResults(Common.ComponentFramework.Data.Side side,
                                                                               int presetIndex,
                                                                               CouplerMode couplerMode,
                                                                               LevelUnit levelUnit,
                                                                               InputStimulusType inputStimulusType,
                                                                               int binauralCorrection,
                                                                               double airBoneGapCorrectionPercentage,
                                                                               Common.ComponentFramework.Data.Spectrum maxTarget,
                                                                               Dictionary<int, FittingSpectrum> eStatFittingTargets,
                                                                               IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
                                                                               EnvironmentName environmentOverride = null)
        {
            // Offsets are applied to the eStat spectra first, and compression limiting then acts
            // on the offset-applied result.
            var offsetAppliedTargets = _estatOffsetApplier.CreateOffsetAppliedTarget(eStatFittingTargets, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);
            var compressionLimitedTarget = _compressionLimiter.CreateCompressionLimitedTarget(offsetAppliedTargets, targetCalculations);
            // The binaural step receives no targetCalculations, so it adds no recorded stage.
            var binauralCorrectionAppliedTarget = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(compressionLimitedTarget, binauralCorrection);
            // From this point on, spectra are on the converter's output frequency set, so the
            // air-bone gap, roll-off and later steps work on converted frequencies, not
            // third-octave bands.
            var frequencySetConvertedTarget = _frequencySetConverter.CreateFrequencySetConvertedTarget(binauralCorrectionAppliedTarget, targetCalculations);
            // Side, formula name and the percentage control this correction, and it also records
            // nothing.
            var airBoneGapCorrectedTarget = _airBoneGapCorrector.CreateAirBoneGapCorrectedTarget(frequencySetConvertedTarget, side, FittingFormulaName, airBoneGapCorrectionPercentage);
            var highFrequencyRollOffAppliedTarget = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(airBoneGapCorrectedTarget, FittingFormulaName, presetIndex, targetCalculations);
            // Gain threshold limiting and the non-negative insertion gain correction run after
            // roll-off. Later offsets and vent or low-frequency rules can still change the values
            // they produce.
            var gainThresholdAppliedTarget = _gainThresholdLimiter.ApplyGainThresholdLimit(highFrequencyRollOffAppliedTarget, targetCalculations);
            var nonNegativeInsertionGainTarget = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(gainThresholdAppliedTarget, targetCalculations);
            var targetOffsetAppliedTarget = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(nonNegativeInsertionGainTarget, presetIndex, targetCalculations, environmentOverride);
            // Vent interaction handling is the first step to use couplerMode, together with side
            // and the optional environment override.
            var ventInteractionReducedTarget = _targetVentInteractionMinimizer.CreatesTargetThatMinimizesVentInteraction(targetOffsetAppliedTarget, presetIndex, FittingFormulaName, side, couplerMode, targetCalculations, environmentOverride);

            // The low-frequency rule acts on the vent-adjusted spectra and is the last step that
            // still works in the fitting view before conversion.
            var lowFrequencyRuleAppliedTarget = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(ventInteractionReducedTarget, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);
            // View conversion is the only place that uses levelUnit, inputStimulusType and
            // maxTarget. It turns fitting spectra into the requested coupler mode and level unit.
            var convertedToTargetView = _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(lowFrequencyRuleAppliedTarget, couplerMode, levelUnit, inputStimulusType, maxTarget, presetIndex, FittingFormulaName, targetCalculations, environmentOverride);
            // Overlap correction runs last, on spectra already in the requested view, and takes no
            // targetCalculations, so its effect is not recorded.
            return _targetOverlapCorrector.CreateOverlapCorrectedTarget(convertedToTargetView);
        }
    }
}
