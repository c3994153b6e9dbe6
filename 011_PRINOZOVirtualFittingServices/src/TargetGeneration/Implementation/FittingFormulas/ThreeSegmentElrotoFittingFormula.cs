/*
 * Builds a per-input-level fitting target for the Elroto formula for one ear. GenerateTarget asks
 * the Elroto generator for native insertion-gain curves, pairs each level's curve with a live
 * third-octave input stimulus taken without environment effects, and converts it to a real-ear
 * aided response. PerformProcessing then sends that set through a fixed chain of injected
 * correctors: frequency-set conversion, air-bone gap, binaural, non-negative insertion gain and
 * target offsets. It then pairs each spectrum with an environment-aware stimulus, minimizes vent
 * interaction and converts to the caller's coupler mode, level unit and stimulus type. The results
 * are stored in a Target keyed by input level category.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;
using PRINOZO.VirtualFitting.Features.Environments;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
    /// <summary>
    /// Generates a FittingFormula target for Elroto that has 3 segments.
    /// </summary>
    public class ThreeSegmentElrotoFittingFormula : ITargetGenerator
    {
        /// <summary>
        /// The eight SubMembersNeedDependencies fields are assigned by the constructor, and each
        /// feeds one stage of the pipeline. The order in which PerformProcessing calls them, not
        /// the field order, sets the processing sequence.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IElrotoTargetGenerator _elrotoTargetGenerator;

        [SubMembersNeedDependencies]
        private readonly IAirBoneGapCorrector _airBoneGapCorrector;

        [SubMembersNeedDependencies]
        private readonly IBinauralCorrectionApplier _binauralCorrectionApplier;

        [SubMembersNeedDependencies]
        private readonly IRealEarSplInsertionGainNonNegativeCorrector _insertionGainNonNegativeCorrector;

        [SubMembersNeedDependencies]
        private readonly IFrequencySetConverter _frequencySetConverter;

        [SubMembersNeedDependencies]
        private readonly ITargetVentInteractionMinimizer _targetVentInteractionMinimizer;

        [SubMembersNeedDependencies]
        private readonly ITargetOffsetApplier _targetOffsetApplier;

        [SubMembersNeedDependencies]
        private readonly ITargetViewConverter _targetViewConverter;

        /// <summary>
        /// Unlike the fields above, the three NeedsDependency fields are not assigned by the
        /// constructor. GenerateTarget and GetInputStimuli use them, so they must hold instances
        /// before either runs.
        /// </summary>
        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;

        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        /// <summary>
        /// Read only when no environment override is given, to decide from the preset's environment
        /// position whether environment effects apply.
        /// </summary>
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreeSegmentElrotoFittingFormula" /> class.
        /// </summary>
        ///
        /// <param name="elrotoTargetGenerator">    The elroto target. </param>
        /// <param name="airBoneGapCorrector">      The air bone gap corrector. </param>
        /// <param name="binauralCorrectionApplier">The binaural correction applier. </param>
        /// <param name="insertionGainNonNegativeCorrector">The real ear spl insertion gain non negative corrector. </param>
        /// <param name="frequencySetConverter">    The frequency set converter. </param>
        /// <param name="targetVentInteractionMinimizer"> The target vent interaction minimizer. </param>
        /// <param name="targetOffsetApplier">      The target offset applier. </param>
        /// <param name="targetViewConverter">      The target view converter. </param>
        public ThreeSegmentElrotoFittingFormula(IElrotoTargetGenerator elrotoTargetGenerator, IAirBoneGapCorrector airBoneGapCorrector, IBinauralCorrectionApplier binauralCorrectionApplier, IRealEarSplInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector, IFrequencySetConverter frequencySetConverter, ITargetVentInteractionMinimizer targetVentInteractionMinimizer, ITargetOffsetApplier targetOffsetApplier, ITargetViewConverter targetViewConverter)
        {
            // Each argument is passed through ThrowIfNull, and the value it returns is what gets
            // stored.
            _elrotoTargetGenerator = elrotoTargetGenerator.ThrowIfNull(nameof(elrotoTargetGenerator));
            _airBoneGapCorrector = airBoneGapCorrector.ThrowIfNull(nameof(airBoneGapCorrector));
            _binauralCorrectionApplier = binauralCorrectionApplier.ThrowIfNull(nameof(binauralCorrectionApplier));
            _insertionGainNonNegativeCorrector = insertionGainNonNegativeCorrector.ThrowIfNull(nameof(insertionGainNonNegativeCorrector));
            _frequencySetConverter = frequencySetConverter.ThrowIfNull(nameof(frequencySetConverter));
            _targetVentInteractionMinimizer = targetVentInteractionMinimizer.ThrowIfNull(nameof(targetVentInteractionMinimizer));
            _targetOffsetApplier = targetOffsetApplier.ThrowIfNull(nameof(targetOffsetApplier));
            _targetViewConverter = targetViewConverter.ThrowIfNull(nameof(targetViewConverter));
        }

        /// <summary>
        /// Generates the target.
        /// </summary>
        ///
        /// <param name="side">                 The side. </param>
        /// <param name="presetIndex">                   The preset index. </param>
        /// <param name="inputLevels">          The input levels. </param>
        /// <param name="couplerMode">          The coupler mode. </param>
        /// <param name="levelUnit">            The level unit. </param>
        /// <param name="inputStimulusType">    The input stimulus type. </param>
        /// <param name="patientData">          Information describing the patient. </param>
        /// <param name="binauralCorrection">   The binaural correction. </param>
        /// <param name="airBoneGapCorrectionPercentage">  The air bone gap correction percentage. </param>
        /// <param name="maxTarget">            Target for the maximum. </param>
        /// <param name="targetCalculations">   Target for the calculation. </param>
        /// <param name="environmentOverride">  The environment override.  If this value is null, then the feature environment settings are used. </param>
        /// <returns>
        /// The target.
        /// </returns>
        public ITarget GenerateTarget(Side side, int presetIndex, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, IPatientData patientData, int binauralCorrection, double airBoneGapCorrectionPercentage, Spectrum maxTarget, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            // maxTarget is checked before the empty-input shortcut, so a null maxTarget is
            // rejected even when no levels are requested. patientData and the other references are
            // not checked here.
            maxTarget.ThrowIfNull(nameof(maxTarget));

            var target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, this.FittingFormulaName);
            // With no input levels, the empty Target is returned before any dependency is called.
            // A null inputLevels makes Enumerable.Any throw.
            if (!inputLevels.Any())
            {
                return target;
            }

            // The same output definition is used here and in GetInputStimuli, so native targets
            // and stimuli share one frequency set.
            var outputDefinition = _frequencySetConverter.OutputDefinition;
            var nativeFittingInsertionGainTargets = _elrotoTargetGenerator.GenerateTarget(side)
                .GetInsertionGainTargets(inputLevels, outputDefinition);
            // Stimuli are requested for the keys the native generator actually returned rather
            // than for inputLevels, so the lookup below uses only keys that were asked for.
            // useEnvironment is false, which gives stimuli without environment effects at this
            // native stage.
            var inputStimuli = this.GetInputStimuli(presetIndex, nativeFittingInsertionGainTargets.Keys.AsReadOnlyList(), false, environmentOverride);

            var nativeFittingTargets = new Dictionary<int, FittingSpectrum>();

            foreach (var insertionGainTarget in nativeFittingInsertionGainTargets)
            {
                // The native spectrum is always described as third-octave, real-ear, live stimulus
                // in HealthLevel units, whatever couplerMode, levelUnit and inputStimulusType the
                // caller asked for. Those are applied only by the final view conversion.
                var nativeFittingTarget = new FittingSpectrum(insertionGainTarget.Value, Bandwidth.ThirdOctave, inputStimuli[insertionGainTarget.Key], insertionGainTarget.Key, CouplerMode.RealEar, InputStimulusType.Live, LevelUnit.HealthLevel);
                var targetPure = _acousticViewConversionService.ConvertToRealEarAidedResponse(nativeFittingTarget, this.FittingFormulaName, true);

                // Keyed by input level. Keys come from enumerating another dictionary, so Add
                // never meets a duplicate here.
                nativeFittingTargets.Add(insertionGainTarget.Key, targetPure);
            }

            foreach (var convertedTarget in this.PerformProcessing(side, presetIndex, patientData, binauralCorrection, airBoneGapCorrectionPercentage, couplerMode, levelUnit, inputStimulusType, maxTarget, nativeFittingTargets, targetCalculations, environmentOverride))
            {
                // PerformProcessing returns spectra keyed by input level, but the Target is filled
                // by each spectrum's InputLevelCategory, so the mapping from level to category
                // decides the slot each result lands in.
                target.Add(convertedTarget.Value.InputLevelCategory, convertedTarget.Value);
            }

            return target;
        }

        /// <summary>
        /// Returns live third-octave stimuli keyed by input level. Level offsets are always
        /// applied; environment effects are applied only when useEnvironment is true and the
        /// environment is acoustic.
        /// </summary>
        private IReadOnlyDictionary<int, Spectrum> GetInputStimuli(int presetIndex, IReadOnlyList<int> inputLevels, bool useEnvironment, EnvironmentName environmentOverride = null)
        {
            // A non-null override decides alone; otherwise the preset's environment is read. The
            // preset lookup happens even when useEnvironment is false, so presetIndex must index
            // FeaturePresets whenever no override is given.
            var isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;
            return _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(inputLevels, InputStimulusType.Live, presetIndex, FittingFormulaName, _frequencySetConverter.OutputDefinition, useEnvironment && !isNonAcousticEnvironment, applyLevelOffsets: true, environmentOverride);
        }

        /// <summary>
        /// Runs the fixed correction chain on the real-ear aided native targets and returns them in
        /// the caller's requested view, keyed by input level.
        /// </summary>
        private IReadOnlyDictionary<int, FittingSpectrum> PerformProcessing(Side side, int presetIndex, IPatientData patientData, int binauralCorrection, double airBoneGapCorrectionPercentage, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, Spectrum maxTarget, Dictionary<int, FittingSpectrum> nativeFittingTargets, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            // Each of these five steps takes the previous step's output, so reordering changes
            // what later steps see. For example, target offsets are applied after the non-negative
            // insertion-gain correction and are not passed through it.
            var frequencySetConvertedTargetsSpectrum = _frequencySetConverter.CreateFrequencySetConvertedTarget(nativeFittingTargets, targetCalculations);
            var airBoneGapCorrectedSpectrum = _airBoneGapCorrector.CreateAirBoneGapCorrectedTarget(frequencySetConvertedTargetsSpectrum, side, FittingFormulaName, airBoneGapCorrectionPercentage);
            var binauralCorrectedTargetsSpectrum = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(airBoneGapCorrectedSpectrum, binauralCorrection);
            var insertionGainNonNegativeTargetsSpectrum = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(binauralCorrectedTargetsSpectrum, patientData, FittingFormulaName);
            var targetOffsetAppliedTargetsSpectrum = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(insertionGainNonNegativeTargetsSpectrum, presetIndex, targetCalculations, environmentOverride);

            // This second stimulus fetch passes useEnvironment as true, so unlike the native
            // stage, the stimuli now include environment effects unless the environment is
            // non-acoustic.
            var inputStimuli = this.GetInputStimuli(presetIndex, targetOffsetAppliedTargetsSpectrum.Keys.AsReadOnlyList(), true, environmentOverride);
            var fittingTargets = new Dictionary<int, FittingSpectrum>();

            foreach (var target in targetOffsetAppliedTargetsSpectrum)
            {
                // Each processed spectrum is rebuilt from its third-octave output spectrum and
                // paired with the environment-aware stimulus for its level. It keeps the coupler
                // mode, stimulus type and level unit the chain produced.
                var fittingTarget = new FittingSpectrum(target.Value.GetOutputSpectrum(Bandwidth.ThirdOctave), Bandwidth.ThirdOctave, inputStimuli[target.Key], target.Key, target.Value.CouplerMode, target.Value.InputStimulusType, target.Value.LevelUnit);
                fittingTargets.Add(target.Key, fittingTarget);
            }

            // Vent interaction is minimized on the rebuilt spectra before conversion to the
            // requested view, with side and couplerMode passed as the caller gave them.
            var ventInteractionMinimizedTarget = _targetVentInteractionMinimizer.CreatesTargetThatMinimizesVentInteraction(fittingTargets, presetIndex, this.FittingFormulaName, side, couplerMode, targetCalculations, environmentOverride);
            // The last step converts to the caller's couplerMode, levelUnit and inputStimulusType
            // and also receives maxTarget, the preset and any environment override.
            return _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(ventInteractionMinimizedTarget, couplerMode, levelUnit, inputStimulusType, maxTarget, presetIndex, FittingFormulaName, targetCalculations, environmentOverride);
        }

        /// <inheritdoc />
        public FittingFormulaName FittingFormulaName => FittingFormulaName.Elroto;
    }
}
