/*
 * Computes a fitting target for the Estat formula, one spectrum per input level. For each level it
 * gets third-octave input stimuli and builds NL1 and NALR native targets. The Estat native target
 * combines those two into one spectrum per level. Each spectrum is wrapped with its stimulus in a
 * FittingSpectrum and passed through a fixed chain of correction steps, each feeding the next.
 * When the caller supplies targetCalculations, the native spectra and several later steps record
 * their intermediate results there, keyed by input level category. The final spectra are gathered
 * into a Target.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
    /// <summary>
    /// Holds no per-call state of its own: every field is readonly, and each GenerateTarget call
    /// works only on its arguments and the injected collaborators.
    /// </summary>
    public class FourSegmentEstatFittingFormula : ITargetGenerator
    {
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

        /// <summary>
        /// Neither this field nor _environmentsFeature is set by the constructor, and
        /// GetInputStimuli dereferences both, so they must be filled before GenerateTarget runs.
        /// _environmentsFeature is only read when no environment override is given.
        /// </summary>
        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Each collaborator is checked with ThrowIfNull, so a null argument fails at construction
        /// rather than partway through a target calculation.
        /// </summary>
        public FourSegmentEstatFittingFormula(
            INalNonLinearNativeTarget nalNonLinearTarget,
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
            ITargetViewConverter targetViewConverter)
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
        }

        /// <summary>
        /// This value is passed to most pipeline steps and to the stimulus provider, and its
        /// IsLinearFittingFormula flag is used when the Target is created.
        /// </summary>
        public FittingFormulaName FittingFormulaName => FittingFormulaName.Estat;

        /// <summary>
        /// maxTarget and inputLevels must be non-null. targetCalculations may be null, but if given
        /// it must hold an entry for every category the levels map to, or its indexer throws.
        /// couplerMode, levelUnit and inputStimulusType affect only the final view conversion; all
        /// earlier steps work in a fixed internal form.
        /// </summary>
        public ITarget GenerateTarget(
            Side side,
            int presetIndex,
            IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            IPatientData patientData,
            int binauralCorrection,
            double airBoneGapCorrectionPercentage,
            Spectrum maxTarget,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
            EnvironmentName environmentOverride = null)
        {
            maxTarget.ThrowIfNull("maxTarget");

            Target target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, FittingFormulaName, false);

            // Check to see if there is at least on input level set that we have to process
            if (!inputLevels.Any())
            {
                // An empty level list returns an empty Target without calling any collaborator.
                return target;
            }

            // Later steps are driven by the keys of the returned stimuli rather than the caller's
            // list. The Estat targets must be keyed by the same levels, because each one is looked
            // up in inputStimuli below.
            var inputStimuli = GetInputStimuli(presetIndex, inputLevels, environmentOverride);
            var reorderedInputLevels = inputStimuli.Keys.AsReadOnlyList();

            // Invoke Nal NonLinearNativeTarget
            var nalNonLinearTargets = _nalNonLinearTarget.GenerateTarget(side, reorderedInputLevels, patientData);

            // The NL1, NALR and eStat stages each call SetResult on the same per-category entry
            // with their own label, so an entry receives these spectra in that order.
            if (targetCalculations != null)
            {
                const string comment = "NL1 target";
                foreach (KeyValuePair<int, Spectrum> pair in nalNonLinearTargets)
                {
                    targetCalculations[FittingSpectrum.GetInputLevelCategory(pair.Key)].SetResult(pair.Value, comment);
                }
            }

            // Invoke Nalr NativeTarget
            var nalrTargets = _nalrNativeTarget.GenerateTarget(side, reorderedInputLevels);

            if (targetCalculations != null)
            {
                const string comment = "Nalr target";
                foreach (KeyValuePair<int, Spectrum> pair in nalrTargets)
                {
                    targetCalculations[FittingSpectrum.GetInputLevelCategory(pair.Key)].SetResult(pair.Value, comment);
                }
            }

            // Invoke Estat NativeTarget
            var eStatTargets = _estatNativeTarget.GenerateTarget(reorderedInputLevels, nalNonLinearTargets, nalrTargets);

            // Create the FittingSpectrum that wraps the eStat NativeTarget
            var fittingSpectrums = new Dictionary<int, FittingSpectrum>();

            // Each native spectrum is tagged as third-octave, 8 cm³ coupler, Chirp60 and dB SPL
            // regardless of the caller's view options; conversion to the requested view happens
            // only at the end of ProcessTargetResults. A duplicate level key would make
            // Dictionary.Add throw.
            foreach (KeyValuePair<int, Spectrum> pair in eStatTargets)
            {
                FittingSpectrum fittingSpec = new FittingSpectrum(
                    pair.Value,
                    Bandwidth.ThirdOctave,
                    inputStimuli[pair.Key],
                    pair.Key,
                    CouplerMode.EightCm3,
                    InputStimulusType.Chirp60,
                    LevelUnit.DbSpl);

                fittingSpectrums.Add(pair.Key, fittingSpec);
            }

            if (targetCalculations != null)
            {
                const string comment = "eStat Native target";

                foreach (FittingSpectrum fittingSpec in fittingSpectrums.Values)
                {
                    // Records each spectrum's output spectrum in third-octave bandwidth, the same
                    // bandwidth the wrapper was built with.
                    targetCalculations[fittingSpec.InputLevelCategory].SetResult(fittingSpec.GetOutputSpectrum(Bandwidth.ThirdOctave), comment);
                }
            }

            // Process Target
            foreach (var pair in ProcessTargetResults(side, presetIndex, couplerMode, levelUnit, inputStimulusType, binauralCorrection, airBoneGapCorrectionPercentage, maxTarget, fittingSpectrums, targetCalculations, environmentOverride))
            {
                target.Add(pair.Value.InputLevelCategory, pair.Value);
            }

            // Return the generated target
            return target;
        }

        private IReadOnlyDictionary<int, Spectrum> GetInputStimuli(int presetIndex, IReadOnlyList<int> inputLevels, EnvironmentName environmentOverride = null)
        {
            // An explicit environment override decides the mode. Otherwise the preset's
            // environment position is used, so presetIndex must be a valid index into the feature
            // presets and the feature must implement IHasFeaturePresets. For example, with no
            // override and a non-acoustic preset environment, false is passed as the acoustic flag
            // below.
            bool isNonAcousticMode = environmentOverride?.IsNonAcousticEnvironment ?? ((IHasFeaturePresets<IEnvironmentsFeaturePreset>)_environmentsFeature).FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;

            // Requests stimuli on the converter's output frequency definition, the same set the
            // targets are converted to later in ProcessTargetResults.
            return _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(
                inputLevels,
                InputStimulusType.Chirp60,
                presetIndex,
                FittingFormulaName,
                _frequencySetConverter.OutputDefinition,
                !isNonAcousticMode,
                true,
                environmentOverride);
        }

        /// <summary>
        /// Runs a fixed sequence in which every step takes the previous step's result. Compression
        /// limiting and binaural correction act on the third-octave spectra before the frequency
        /// set conversion. All later steps, from air-bone gap correction on, act on the converted
        /// set. The binaural, air-bone gap and overlap steps receive no targetCalculations, so they
        /// record nothing there.
        /// </summary>
        private IReadOnlyDictionary<int, FittingSpectrum> ProcessTargetResults(
            Side side,
            int presetIndex,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            int binauralCorrection,
            double airBoneGapCorrectionPercentage,
            Spectrum maxTarget,
            Dictionary<int, FittingSpectrum> eStatFittingTargets,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
            EnvironmentName environmentOverride = null)
        {
            // Create a new target with the specified offsets applied
            var offsetAppliedTargets = _estatOffsetApplier.CreateOffsetAppliedTarget(eStatFittingTargets, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);

            // Create a new target with the limited values applied
            var compressionLimitedTarget = _compressionLimiter.CreateCompressionLimitedTarget(offsetAppliedTargets, targetCalculations);

            // Create new target with the specified binaural correction applied
            var binauralCorrectionAppliedTargets = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(compressionLimitedTarget, binauralCorrection);

            // Convert the target to the output frequency set
            var processedTargets = _frequencySetConverter.CreateFrequencySetConvertedTarget(binauralCorrectionAppliedTargets, targetCalculations);

            // Airbone gap correction
            var abgCorrectedTargets = _airBoneGapCorrector.CreateAirBoneGapCorrectedTarget(processedTargets, side, FittingFormulaName, airBoneGapCorrectionPercentage);

            // High frequency roll off processing
            var highFrequencyRollOffAppliedTargets = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(abgCorrectedTargets, FittingFormulaName, presetIndex, targetCalculations);

            // Ensure that the insertion gain is not negative
            var insertionGainNonNegativeTarget = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(highFrequencyRollOffAppliedTargets, targetCalculations);

            // Apply target offsets.
            var targetOffsetAppliedTargets = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(insertionGainNonNegativeTarget, presetIndex, targetCalculations, environmentOverride);

            // Minimize the interaction of the gain with the vent
            var ventInteractionMinimizedTargets = _targetVentInteractionMinimizer.CreatesTargetThatMinimizesVentInteraction(targetOffsetAppliedTargets, presetIndex, FittingFormulaName, side, couplerMode, targetCalculations, environmentOverride);

            // Apply low frequency rule
            var lowFrequencyRuleAppliedTargets = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(ventInteractionMinimizedTargets, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);

            // Convert FittingSpectrums to the specified view options
            var displayableTargets = _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(lowFrequencyRuleAppliedTargets, couplerMode, levelUnit, inputStimulusType, maxTarget, presetIndex, FittingFormulaName, targetCalculations, environmentOverride);

            // Correct the overlap between the input level categories
            var overlapCorrectedTargets = _targetOverlapCorrector.CreateOverlapCorrectedTarget(displayableTargets);

            // The dictionary is keyed by input level; GenerateTarget re-keys each spectrum by its
            // InputLevelCategory when adding it to the Target.
            return overlapCorrectedTargets;

        }
    }
}
