/*
 * Builds a NAL-R prescription target for one ear from a preset's input levels. It first gets
 * third-octave noise input stimuli for the requested levels and a native NAL-R gain spectrum for
 * each level, and wraps each pair as a FittingSpectrum. It then passes these through a fixed chain
 * of correction components in ProcessResults, ending with conversion to the caller's coupler, unit
 * and stimulus type. The final spectra are collected into a Target keyed by input level category.
 * When a calculation log is supplied, the native target and the intermediate steps record their
 * results in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
    public class FourSegmentNalrFittingFormula : ITargetGenerator
    {
        /// <summary>
        /// Each of these components performs one stage of the pipeline in ProcessResults; the
        /// frequency set converter also supplies the output frequency definition used when
        /// requesting input stimuli.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly INalrNativeTarget _nalrNativeTarget;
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
        private readonly ILowFrequencyRuleApplier _lowFrequencyRuleApplier;
        [SubMembersNeedDependencies]
        private readonly ITargetOffsetApplier _targetOffsetApplier;
        /// <summary>
        /// These two services are read only in GetInputStimuli, to decide whether the environment
        /// is acoustic and to fetch the stimuli.
        /// </summary>
        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [SubMembersNeedDependencies]
        private readonly ITargetViewConverter _targetViewConverter;

        public FourSegmentNalrFittingFormula(
            INalrNativeTarget nalrNativeTarget,
            IAirBoneGapCorrector airBoneGapCorrector,
            IFourSegmentHighFrequencyRollOffApplier highFrequencyRollOffApplier,
            IBinauralCorrectionApplier binauralCorrectionApplier,
            IInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector,
            IFrequencySetConverter frequencySetConverter,
            ILowFrequencyRuleApplier lowFrequencyRuleApplier,
            ITargetOffsetApplier targetOffsetApplier,
            ITargetViewConverter targetViewConverter)
        {
            _nalrNativeTarget = nalrNativeTarget.ThrowIfNull(nameof(nalrNativeTarget));
            _airBoneGapCorrector = airBoneGapCorrector.ThrowIfNull(nameof(airBoneGapCorrector));
            _highFrequencyRollOffApplier = highFrequencyRollOffApplier.ThrowIfNull(nameof(highFrequencyRollOffApplier));
            _binauralCorrectionApplier = binauralCorrectionApplier.ThrowIfNull(nameof(binauralCorrectionApplier));
            _insertionGainNonNegativeCorrector = insertionGainNonNegativeCorrector.ThrowIfNull(nameof(insertionGainNonNegativeCorrector));
            _frequencySetConverter = frequencySetConverter.ThrowIfNull(nameof(frequencySetConverter));
            _lowFrequencyRuleApplier = lowFrequencyRuleApplier.ThrowIfNull(nameof(lowFrequencyRuleApplier));
            _targetOffsetApplier = targetOffsetApplier.ThrowIfNull(nameof(targetOffsetApplier));
            _targetViewConverter = targetViewConverter.ThrowIfNull(nameof(targetViewConverter));
        }

        /// <summary>
        /// Always Nalr, so IsLinearFittingFormula on this value decides the linearity flag of every
        /// Target built here; the same name is passed to the stimulus provider and to several
        /// pipeline stages.
        /// </summary>
        public FittingFormulaName FittingFormulaName { get { return FittingFormulaName.Nalr; } }

        public ITarget GenerateTarget(Side side, int presetIndex, IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType,
            IPatientData patientData, int binauralCorrection, double airBoneGapCorrectionPercentage, Spectrum maxTarget,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
            EnvironmentName environmentOverride = null)
        {
            // The maxTarget check runs before the empty-input early return, so a call with no
            // input levels still goes through it even though maxTarget is used only in the final
            // view conversion.
            maxTarget.ThrowIfNull(nameof(maxTarget));
            var target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, FittingFormulaName, false);
            // With no input levels the returned Target holds no spectra, and no stimulus lookup or
            // native generation happens; a null inputLevels makes LINQ's Any throw
            // ArgumentNullException.
            if (!inputLevels.Any())
            {
                return target;
            }

            var unconvertedInputStimulus = GetInputStimuli(presetIndex, inputLevels, environmentOverride);
            // The native target is generated for the keys of the stimulus dictionary, not directly
            // for the caller's inputLevels, so the provider decides which specific levels go
            // forward.
            var unconvertedSpecificInputLevels = unconvertedInputStimulus.Keys.AsReadOnlyList();
            var unconvertedNalrNativeTarget = _nalrNativeTarget.GenerateTarget(side, unconvertedSpecificInputLevels);
            var unconvertedFittingSpectrums = new Dictionary<int, FittingSpectrum>();
            // Every key in the native target is looked up in the stimulus dictionary, so a level
            // the native target adds beyond the stimulus keys would make the indexer throw.
            foreach (var kvp in unconvertedNalrNativeTarget)
            {
                // Native spectrums are fixed to third-octave, gauge coupler, noise stimulus and
                // gain (the native target is the real-ear insertion gain). Only the view converter at the end of ProcessResults moves them to the
                // caller's coupler, unit and stimulus type.
                var unconvertedFittingSpectrum = new FittingSpectrum(kvp.Value, Bandwidth.ThirdOctave,
                                                                     unconvertedInputStimulus[kvp.Key], kvp.Key,
                                                                     CouplerMode.Gauge, InputStimulusType.Noise,
                                                                     LevelUnit.Gain);
                unconvertedFittingSpectrums.Add(kvp.Key, unconvertedFittingSpectrum);
            }
            // The calculation log is optional; when present it needs an entry for every
            // InputLevelCategory the native spectra report, since a missing category makes the
            // indexer throw.
            if (targetCalculations != null)
            {
                const string description = "Native target";
                foreach (var unconvertedFittingSpectrum in unconvertedFittingSpectrums.Values)
                {
                    targetCalculations[unconvertedFittingSpectrum.InputLevelCategory].SetResult(
                        unconvertedFittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave), description);
                }
            }
            // The returned spectra are already converted to the requested coupler, level unit and
            // stimulus type, so no further conversion happens before they are added.
            var unscaledFittingSpectrums = ProcessResults(side, presetIndex, couplerMode, levelUnit, inputStimulusType, binauralCorrection,
                                                          airBoneGapCorrectionPercentage, maxTarget, unconvertedFittingSpectrums,
                                                          targetCalculations, environmentOverride);

            foreach (var unscaledFittingSpectrum in unscaledFittingSpectrums)
            {
                target.Add(unscaledFittingSpectrum.Value.InputLevelCategory, unscaledFittingSpectrum.Value);
            }
            return target;
        }

        private IReadOnlyDictionary<int, Spectrum> GetInputStimuli(int presetIndex, IReadOnlyList<int> inputLevels,
            EnvironmentName environmentOverride = null)
        {
            // An explicit environment override takes precedence; only without one is the preset's
            // own environment position consulted, which requires presetIndex to be valid for
            // FeaturePresets.
            var isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment
                                   ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;

            // The stimulus is requested on the converter's output frequency definition, so the
            // stimuli attached to the spectra match the frequency set that the later conversion
            // step produces; the acoustic flag is passed inverted from isNonAcousticEnvironment.
            return _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(inputLevels,
                InputStimulusType.Noise, presetIndex, FittingFormulaName, _frequencySetConverter.OutputDefinition,
                !isNonAcousticEnvironment, true, environmentOverride);
        }

        private IReadOnlyDictionary<int, FittingSpectrum> ProcessResults(Side side, int presetIndex, CouplerMode couplerMode,
            LevelUnit levelUnit, InputStimulusType inputStimulusType, int binauralCorrection,
            double airBoneGapCorrectionPercentage, Spectrum maxTarget,
            Dictionary<int, FittingSpectrum> nalrFittingTargets,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
            EnvironmentName environmentOverride = null)
        {
            // Each stage receives the previous stage's result, so order matters: binaural
            // correction acts on native third-octave data, air-bone gap correction and roll-off
            // act after frequency set conversion, and view conversion comes last.
            var binauralCorrectionAppliedTarget = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(nalrFittingTargets, binauralCorrection);

            var frequencySetConvertedTarget = _frequencySetConverter.CreateFrequencySetConvertedTarget(binauralCorrectionAppliedTarget, targetCalculations);

            var airBoneGapCorrectedTarget = _airBoneGapCorrector.CreateAirBoneGapCorrectedTarget(frequencySetConvertedTarget, side, FittingFormulaName, airBoneGapCorrectionPercentage);

            var highFrequencyRollOffTarget = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(airBoneGapCorrectedTarget, FittingFormulaName, presetIndex, targetCalculations);

            // Non-negative insertion gain correction runs after roll-off but before target offsets
            // and the low-frequency rule, so those two later stages act on its output rather than
            // on the rolled-off values.
            var insertionGainNonNegativeTarget = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(highFrequencyRollOffTarget, targetCalculations);

            var targetOffsetAppliedTarget = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(insertionGainNonNegativeTarget, presetIndex, targetCalculations, environmentOverride);

            var lowFrequencyRuleAppliedTarget = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(targetOffsetAppliedTarget, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);

            // maxTarget is consumed only here, together with the caller's view parameters; every
            // earlier stage still works in the gauge, noise and gain form set up in
            // GenerateTarget.
            return _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(lowFrequencyRuleAppliedTarget, couplerMode, levelUnit, inputStimulusType, maxTarget, presetIndex, FittingFormulaName, targetCalculations, environmentOverride);
        }
    }
}
