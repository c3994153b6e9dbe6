/*
 * Builds a target for one side by generating a native spectrum per input level, pairing each with
 * a third-octave input stimulus, then passing the set through a fixed chain of injected correction
 * steps. GenerateTarget fetches stimuli through GetInputStimuli, wraps the native spectra, and
 * hands them to ProcessResults, which calls each step on the previous step's output and ends by
 * converting to the caller's requested view. The optional targetCalculations dictionary is shared
 * along the way: GenerateTarget records the native target in it, and most steps receive it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
    public class FourSegmentWfaFittingFormula : ITargetGenerator
    {
        /// <summary>
        /// Each step component below is called once per GenerateTarget call. _frequencySetConverter
        /// is also read in GetInputStimuli for its output frequency definition.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IWfaNativeTarget _wfaNativeTarget;

        [SubMembersNeedDependencies]
        private readonly IWfaLowFrequencyRollOffApplier _wfaRollOffApplier;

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

        [SubMembersNeedDependencies]
        private readonly ITargetViewConverter _targetViewConverter;

        /// <summary>
        /// These two are not constructor parameters and are read only by GetInputStimuli, to look
        /// up the preset environment and fetch stimuli.
        /// </summary>
        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        public FourSegmentWfaFittingFormula(IWfaNativeTarget wfaNativeTarget,
                                            IWfaLowFrequencyRollOffApplier wfaRollOffApplier,
                                            IAirBoneGapCorrector airBoneGapCorrector,
                                            IFourSegmentHighFrequencyRollOffApplier highFrequencyRollOffApplier,
                                            IBinauralCorrectionApplier binauralCorrectionApplier,
                                            IInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector,
                                            IFrequencySetConverter frequencySetConverter,
                                            ILowFrequencyRuleApplier lowFrequencyRuleApplier,
                                            ITargetOffsetApplier targetOffsetApplier,
                                            ITargetViewConverter targetViewConverter)
        {
            // Every component is checked here, so a missing one fails when the object is
            // constructed rather than partway through a target calculation.
            _wfaNativeTarget = wfaNativeTarget.ThrowIfNull(nameof(wfaNativeTarget));
            _wfaRollOffApplier = wfaRollOffApplier.ThrowIfNull(nameof(wfaRollOffApplier));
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
        /// Besides naming this formula, the value is passed to the stimulus provider and to several
        /// steps, so it affects their results.
        /// </summary>
        public FittingFormulaName FittingFormulaName => FittingFormulaName.Wfa;

        /// <summary>
        /// targetCalculations may be null. When it is given, it needs an entry for every
        /// InputLevelCategory the native target produces, because its indexer is read without a key
        /// check.
        /// </summary>
        public ITarget GenerateTarget(Side side,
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
            // This check runs before the empty-input return, so a null maxTarget throws even when
            // no levels are requested.
            maxTarget.ThrowIfNull(nameof(maxTarget));
            // The target is created first so that empty inputLevels still yields a target carrying
            // the patient data and formula flags, just with no spectra.
            var target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, FittingFormulaName);
            if (!inputLevels.Any())
            {
                return target;
            }

            // The native target is generated for the stimulus keys rather than for inputLevels
            // directly, so it only covers levels the provider returned a stimulus for.
            var stimulus = GetInputStimuli(presetIndex, inputLevels, environmentOverride);
            var nativeTarget = _wfaNativeTarget.GenerateTarget(side, stimulus.Keys.AsReadOnlyList());

            var wfaFittingTargets = new Dictionary<int, FittingSpectrum>();
            // The stimulus indexer throws if the native target yields a key that has no stimulus.
            // Add also throws if the same key appears twice.
            foreach (var nativeTargetKvp in nativeTarget)
            {
                // Every spectrum starts in one fixed working form: a 2cc coupler, a calibrated
                // stimulus and dB SPL. The caller's couplerMode, levelUnit and inputStimulusType
                // are applied only at the final view conversion.
                var fittingSpectrum = new FittingSpectrum(nativeTargetKvp.Value,
                                                          Bandwidth.Hertz,
                                                          stimulus[nativeTargetKvp.Key],
                                                          nativeTargetKvp.Key,
                                                          CouplerMode.AcSim2Cc,
                                                          InputStimulusType.Calibrated,
                                                          LevelUnit.DbSpl);
                wfaFittingTargets.Add(nativeTargetKvp.Key, fittingSpectrum);
            }

            if (targetCalculations != null)
            {
                // The native target is recorded before any correction, which gives each category a
                // baseline entry ahead of the later steps' entries.
                var description = "Native target";
                foreach (var fittingTarget in wfaFittingTargets.Values)
                {
                    targetCalculations[fittingTarget.InputLevelCategory].SetResult(fittingTarget.GetOutputSpectrum(Bandwidth.Hertz), description);
                }
            }

            // ProcessResults returns spectra keyed by the same int keys. The target is then filled
            // by each spectrum's InputLevelCategory.
            var levels = ProcessResults(side, presetIndex, couplerMode, levelUnit, inputStimulusType, binauralCorrection, airBoneGapCorrectionPercentage, maxTarget, wfaFittingTargets, targetCalculations, environmentOverride);
            foreach (var outputTarget in levels)
            {
                target.Add(outputTarget.Value.InputLevelCategory, outputTarget.Value);
            }

            return target;
        }

        private IReadOnlyDictionary<int, Spectrum> GetInputStimuli(int presetIndex, IReadOnlyList<int> inputLevels, EnvironmentName environmentOverride = null)
        {
            // An override environment takes precedence over the preset. Without one, presetIndex
            // must be a valid index into FeaturePresets. isReal is true for a non-acoustic
            // environment, and its negation is what the provider receives.
            var isReal = environmentOverride?.IsNonAcousticEnvironment ??
                         _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;

            // Stimuli are requested on the converter's output frequency definition, so they match
            // the frequency set the later steps work on.
            return _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(inputLevels, InputStimulusType.Calibrated, presetIndex, FittingFormulaName, _frequencySetConverter.OutputDefinition, !isReal, true, environmentOverride);
        }

        /// <summary>
        /// The order matters because each step consumes the previous step's result. Roll-off and
        /// binaural correction run before the frequency-set conversion, and every later step runs
        /// on the converted set.
        /// </summary>
        private IReadOnlyDictionary<int, FittingSpectrum> ProcessResults(Side side,
                                                                         int presetIndex,
                                                                         CouplerMode couplerMode,
                                                                         LevelUnit levelUnit,
                                                                         InputStimulusType inputStimulusType,
                                                                         int binauralCorrection,
                                                                         double airBoneGapCorrectionPercentage,
                                                                         Spectrum maxTarget,
                                                                         Dictionary<int, FittingSpectrum> wfaFittingTargets,
                                                                         IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
                                                                         EnvironmentName environmentOverride = null)
        {
            var rollOffApplied = _wfaRollOffApplier.CreateWfaRollOffAppliedTarget(wfaFittingTargets, side);
            var correctionApplied = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(rollOffApplied, binauralCorrection);
            var setConverted = _frequencySetConverter.CreateFrequencySetConvertedTarget(correctionApplied, targetCalculations);
            // The air-bone gap correction takes a percentage, which the corrector receives
            // unchanged along with the side and formula name.
            var airBone = _airBoneGapCorrector.CreateAirBoneGapCorrectedTarget(setConverted, side, FittingFormulaName, airBoneGapCorrectionPercentage);
            var highRollOff = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(airBone, FittingFormulaName, presetIndex, targetCalculations);
            // This correction follows the roll-off and air-bone steps, so it acts on their output.
            // The offset and low-frequency rule steps after it can still change the values.
            var nonNegative = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(highRollOff, targetCalculations);
            // The offset and low-frequency rule steps both take environmentOverride, so an
            // overridden environment can change them independently of the preset.
            var offsetApplied = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(nonNegative, presetIndex, targetCalculations, environmentOverride);
            var ruleApplied = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(offsetApplied, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);

            // This final step turns the working dB SPL, 2cc, calibrated spectra into the requested
            // coupler mode, level unit and stimulus type, with maxTarget supplied to it.
            return _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(ruleApplied, couplerMode, levelUnit, inputStimulusType, maxTarget, presetIndex, FittingFormulaName, targetCalculations, environmentOverride);
        }
    }
}
