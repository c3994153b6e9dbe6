/*
 * Builds one side's fitting target from a native NAL-NL3 calculation and then passes it through a
 * fixed chain of correction stages. GenerateTarget gets third-octave input stimuli per level, has
 * the native target produce an output spectrum for each level with a stimulus, and wraps each pair
 * as a 2cc dB SPL FittingSpectrum. ProcessResults then applies binaural correction, frequency set
 * conversion, four-segment high-frequency roll-off, non-negative insertion gain, target offsets
 * and the low-frequency rule in that order, then converts to the caller's coupler mode and unit.
 * The formula name is fixed to NalNl3 and is passed to the stimulus provider and to the stages.
 */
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
    /// <summary>
    ///     The four segment NAL-NL3 fitting formula.
    /// </summary>
    public class FourSegmentNalNonLinear3FittingFormula : ITargetGenerator
    {
        /// <summary>
        /// Produces the uncorrected third-octave spectra per input level; unlike the stages, it is
        /// not given targetCalculations.
        /// </summary>
        [SubMembersNeedDependencies] private readonly INalNonLinear3NativeTarget _nalNonLinear3NativeTarget;

        [SubMembersNeedDependencies] private readonly IFourSegmentHighFrequencyRollOffApplier _highFrequencyRollOffApplier;

        [SubMembersNeedDependencies] private readonly IBinauralCorrectionApplier _binauralCorrectionApplier;

        [SubMembersNeedDependencies] private readonly IInsertionGainNonNegativeCorrector _insertionGainNonNegativeCorrector;

        [SubMembersNeedDependencies] private readonly IFrequencySetConverter _frequencySetConverter;

        [SubMembersNeedDependencies] private readonly ILowFrequencyRuleApplier _lowFrequencyRuleApplier;

        [SubMembersNeedDependencies] private readonly ITargetOffsetApplier _targetOffsetApplier;

        [SubMembersNeedDependencies] private readonly ITargetViewConverter _targetViewConverter;

        /// <summary>
        /// Not assigned in the constructor, yet GetInputStimuli calls it for any non-empty input
        /// level list, so it must be set before GenerateTarget runs.
        /// </summary>
        [NeedsDependency] private readonly IInputStimulusProviderService _inputStimulusProviderService;

        /// <summary>
        /// Also not assigned in the constructor; it is read only when no environment override is
        /// given.
        /// </summary>
        [NeedsDependency] private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Each argument is null-checked so that an absent stage fails at construction; unlike the
        /// generator that takes a name, this one has no name argument because the name is fixed.
        /// </summary>
        public FourSegmentNalNonLinear3FittingFormula(INalNonLinear3NativeTarget nalNonLinear3NativeTarget,
            IFourSegmentHighFrequencyRollOffApplier highFrequencyRollOffApplier,
            IBinauralCorrectionApplier binauralCorrectionApplier,
            IInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector,
            IFrequencySetConverter frequencySetConverter,
            ILowFrequencyRuleApplier lowFrequencyRuleApplier,
            ITargetOffsetApplier targetOffsetApplier,
            ITargetViewConverter targetViewConverter)
        {
            _nalNonLinear3NativeTarget = nalNonLinear3NativeTarget.ThrowIfNull(nameof(nalNonLinear3NativeTarget));
            _highFrequencyRollOffApplier = highFrequencyRollOffApplier.ThrowIfNull(nameof(highFrequencyRollOffApplier));
            _binauralCorrectionApplier = binauralCorrectionApplier.ThrowIfNull(nameof(binauralCorrectionApplier));
            _insertionGainNonNegativeCorrector = insertionGainNonNegativeCorrector.ThrowIfNull(nameof(insertionGainNonNegativeCorrector));
            _frequencySetConverter = frequencySetConverter.ThrowIfNull(nameof(frequencySetConverter));
            _lowFrequencyRuleApplier = lowFrequencyRuleApplier.ThrowIfNull(nameof(lowFrequencyRuleApplier));
            _targetOffsetApplier = targetOffsetApplier.ThrowIfNull(nameof(targetOffsetApplier));
            _targetViewConverter = targetViewConverter.ThrowIfNull(nameof(targetViewConverter));
        }

        /// <summary>
        /// Because the name is constant, IsLinearFittingFormula gives the same value on every call
        /// when the Target is created.
        /// </summary>
        public FittingFormulaName FittingFormulaName => FittingFormulaName.NalNl3;

        /// <summary>
        /// couplerMode, levelUnit and maxTarget affect only the final view conversion; the native
        /// spectra are always built in 2cc dB SPL.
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
            inputLevels.ThrowIfNull(nameof(inputLevels));
            maxTarget.ThrowIfNull(nameof(maxTarget));

            var target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, FittingFormulaName);
            // No input levels yields the empty target at once, with no stimulus lookup and nothing
            // written to targetCalculations.
            if (!inputLevels.Any())
            {
                return target;
            }

            var inputStimuli = GetInputStimuli(presetIndex, inputLevels, environmentOverride);
            // Only levels for which a stimulus came back go forward. For example, requesting {50,
            // 65, 80} with stimuli for 50 and 65 alone asks the native target for those two.
            var validInputLevels = inputStimuli.Keys.AsReadOnlyList();
            // Each level returned must exist among the stimulus keys, because the loop indexes
            // inputStimuli by it, and a missing key throws.
            IReadOnlyDictionary<int, Spectrum> nalNonLinearNativeTargets = _nalNonLinear3NativeTarget.GenerateTarget(side, validInputLevels, patientData);

            var nalNonLinearNativeFittingTargets = new Dictionary<int, FittingSpectrum>();

            foreach (KeyValuePair<int, Spectrum> targetPair in nalNonLinearNativeTargets)
            {
                // The caller's inputStimulusType is recorded on the spectrum, while the stimulus
                // itself was fetched as type NativeTarget.
                var fittingSpectrum = new FittingSpectrum(spectrum: targetPair.Value,
                    bandwidth: Bandwidth.ThirdOctave,
                    inputSpectrum: inputStimuli[targetPair.Key],
                    inputLevel: targetPair.Key,
                    couplerMode: CouplerMode.TwoCc,
                    inputStimulusType: inputStimulusType,
                    levelUnit: LevelUnit.DbSpl);
                nalNonLinearNativeFittingTargets.Add(targetPair.Key, fittingSpectrum);
            }

            // When a record is given, it must contain every input level category that occurs,
            // because the indexer throws for a missing one.
            if (targetCalculations != null)
            {
                const string comment = "Native target";
                foreach (FittingSpectrum fittingSpectrum in nalNonLinearNativeFittingTargets.Values)
                {
                    // Records the native third-octave output under "Native target" before any
                    // correction stage changes it.
                    targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(fittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave), comment);
                }
            }

            IReadOnlyDictionary<int, FittingSpectrum> fittingTargets;
            fittingTargets = ProcessResults(presetIndex,
                couplerMode,
                levelUnit,
                inputStimulusType,
                binauralCorrection,
                maxTarget,
                nalNonLinearNativeFittingTargets,
                targetCalculations,
                environmentOverride);

            foreach (KeyValuePair<int, FittingSpectrum> keyValuePair in fittingTargets)
            {
                // Entries are added by the spectrum's own InputLevelCategory, not by the integer
                // level key.
                target.Add(keyValuePair.Value.InputLevelCategory, keyValuePair.Value);
            }

            return target;
        }

        private IReadOnlyDictionary<int, Spectrum> GetInputStimuli(int presetIndex,
                                                                   IReadOnlyList<int> inputLevels,
                                                                   EnvironmentName environmentOverride = null)
        {
            // An override decides by itself; without one, the environment of the preset at
            // presetIndex is used, so the index must be valid for FeaturePresets.
            bool useReferencePressureExposure = environmentOverride?.IsNonAcousticEnvironment ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;

            // The microphone location effect is included only outside non-acoustic environments;
            // level offsets are always applied.
            return _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(inputLevels: inputLevels,
                inputStimulusType: InputStimulusType.NativeTarget,
                presetIndex: presetIndex,
                fittingFormula: FittingFormulaName,
                outputSpectrumDefinition: _frequencySetConverter.OutputDefinition,
                includeMicrophoneLocationEffectInInput: !useReferencePressureExposure,
                applyLevelOffsets: true,
                environmentOverride: environmentOverride);
        }

        /// <summary>
        /// The output of each stage is the input of the next, so reordering these calls changes
        /// which corrections see the results of the others; binaural correction is the only stage
        /// without targetCalculations.
        /// </summary>
        private IReadOnlyDictionary<int, FittingSpectrum> ProcessResults(int presetIndex,
                                                                         CouplerMode couplerMode,
                                                                         LevelUnit levelUnit,
                                                                         InputStimulusType inputStimulusType,
                                                                         int binauralCorrection,
                                                                         Spectrum maxTarget,
                                                                         Dictionary<int, FittingSpectrum> nalNonLinearNativeFittingTargets,
                                                                         IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
                                                                         EnvironmentName environmentOverride = null)
        {
            IReadOnlyDictionary<int, FittingSpectrum> binauralCorrectionAppliedTarget = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(nalNonLinearNativeFittingTargets, binauralCorrection);

            IReadOnlyDictionary<int, FittingSpectrum> frequencySetConvertedTarget = _frequencySetConverter.CreateFrequencySetConvertedTarget(binauralCorrectionAppliedTarget, targetCalculations);

            IReadOnlyDictionary<int, FittingSpectrum> fourSegmentHighFrequencyRolloffTarget = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(frequencySetConvertedTarget, FittingFormulaName, presetIndex, targetCalculations);

            IReadOnlyDictionary<int, FittingSpectrum> insertionGainNonNegative = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(fourSegmentHighFrequencyRolloffTarget, targetCalculations);

            IReadOnlyDictionary<int, FittingSpectrum> targetOffsetAppliedTarget = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(insertionGainNonNegative, presetIndex, targetCalculations, environmentOverride);

            IReadOnlyDictionary<int, FittingSpectrum> lowFrequencyRuleAppliedTarget = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(targetOffsetAppliedTarget, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);

            // Conversion to the requested coupler mode, level unit and stimulus type, and the
            // maxTarget limit passed as maximumLevel, happen only here, after all corrections.
            return _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(inputResults: lowFrequencyRuleAppliedTarget,
                                                                               couplerMode: couplerMode,
                                                                               levelUnit: levelUnit,
                                                                               inputStimulusType: inputStimulusType,
                                                                               maximumLevel: maxTarget,
                                                                               presetIndex: presetIndex,
                                                                               fittingFormulaName: FittingFormulaName,
                                                                               targetCalculations: targetCalculations,
                                                                               environmentOverride: environmentOverride);
        }
    }
}
