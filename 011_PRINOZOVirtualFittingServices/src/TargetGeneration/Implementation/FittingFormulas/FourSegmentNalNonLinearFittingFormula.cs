/*
 * Builds NAL-Nonlinear targets for a set of input levels. GenerateTarget gets broadband
 * third-octave input stimuli for the preset or override environment and asks the native target
 * component for a spectrum at each stimulus level. It resamples each spectrum onto a fixed
 * frequency grid and wraps it as an ear-coupler broadband fitting spectrum. It then runs those
 * spectra through a fixed chain of injected correction stages in PerformNalNonLinearProcessing,
 * where each stage takes the previous stage's output. The results are added to a Target keyed by
 * input level category.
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
    /// <summary>
    /// Holds no mutable state besides its dependencies, so each GenerateTarget call depends only on
    /// its arguments and on what the injected components and features return.
    /// </summary>
    public class FourSegmentNalNonLinearFittingFormula : ITargetGenerator
    {
		/// <summary>
		/// Generates targets using NAL-Nonlinear fitting formula
		/// Based on Cluster 4 tree
		/// Note: In Cluster 4, tree the majority of the tree generate targets by offsetting from them native target
		/// that is used as a base target point
		/// Targets are calculated for every 5db between 20dBSPL - 100dBSPL (1/3 octave)
		/// The terms Native curve and native target are used interchangeably
		/// </summary>
	    [NeedsDependency(Service = typeof(IInputStimulusProviderService))]
		private readonly IInputStimulusProviderService _inputStimulusProviderService;

	    /// <summary>
	    /// Read only by GetInputStimuli, and only when no environment override is given; it is not
	    /// set in the constructor but is marked as a feature dependency.
	    /// </summary>
	    [NeedsDependency(Feature = typeof(IEnvironmentsFeature))]
		private readonly IEnvironmentsFeature _environmentsFeature;

		/// <summary>
		/// Each sub-component is passed through ThrowIfNull before it is stored, so a missing
		/// component fails here rather than partway through target generation.
		/// </summary>
		public FourSegmentNalNonLinearFittingFormula(INalNonLinearNativeTarget nalNonLinearNativeTarget,
			IAirBoneGapCorrector airBoneGapCorrector, IFourSegmentHighFrequencyRollOffApplier highFrequencyRollOffApplier,
			IBinauralCorrectionApplier binauralCorrectionApplier, IInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector,
			IFrequencySetConverter frequencySetConverter, ILowFrequencyRuleApplier lowFrequencyRuleApplier,
			ITargetOverlapCorrector targetOverlapCorrector, ITargetOffsetApplier targetOffsetApplier, ITargetViewConverter targetViewConverter)
		{
			_nalNonLinearNativeTarget = nalNonLinearNativeTarget.ThrowIfNull(nameof(nalNonLinearNativeTarget));
			_airBoneGapCorrector = airBoneGapCorrector.ThrowIfNull(nameof(airBoneGapCorrector));
			_highFrequencyRollOffApplier = highFrequencyRollOffApplier.ThrowIfNull(nameof(highFrequencyRollOffApplier));
			_binauralCorrectionApplier = binauralCorrectionApplier.ThrowIfNull(nameof(binauralCorrectionApplier));
			_insertionGainNonNegativeCorrector = insertionGainNonNegativeCorrector.ThrowIfNull(nameof(insertionGainNonNegativeCorrector));
			_frequencySetConverter = frequencySetConverter.ThrowIfNull(nameof(frequencySetConverter));
			_lowFrequencyRuleApplier = lowFrequencyRuleApplier.ThrowIfNull(nameof(lowFrequencyRuleApplier));
			_targetOverlapCorrector = targetOverlapCorrector.ThrowIfNull(nameof(targetOverlapCorrector));
			_targetOffsetApplier = targetOffsetApplier.ThrowIfNull(nameof(targetOffsetApplier));
			_targetViewConverter = targetViewConverter.ThrowIfNull(nameof(targetViewConverter));
		}

	    #region ITargetGenerator Members

	    /// <summary>
	    /// Besides identifying the formula, this value is passed to most stages and its
	    /// IsLinearFittingFormula flag sets up the returned Target.
	    /// </summary>
	    public FittingFormulaName FittingFormulaName => FittingFormulaName.NalNonlinear;

		/// <summary>
		/// The native spectra are always built as Ear coupler, Broadband and third octave; the
		/// requested couplerMode, levelUnit and inputStimulusType take effect only in the final
		/// view conversion stage.
		/// </summary>
		public ITarget GenerateTarget(Side side, int presetIndex, IReadOnlyList<int> inputLevels, CouplerMode couplerMode,
			LevelUnit levelUnit, InputStimulusType inputStimulusType, IPatientData patientData, int binauralCorrection,
			double airBoneGapCorrectionPercentage, Spectrum maxTarget, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null)
		{
			// Checked before the empty-levels shortcut, so a null maxTarget throws even when there
			// is nothing to generate.
			maxTarget.ThrowIfNull(nameof(maxTarget));

	        var target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, FittingFormulaName, false);
	        // With no input levels, an empty target is returned before any stimulus or native
	        // target work is done.
	        if (!inputLevels.Any()) { return target; }

			var nativeInputStimuli = GetInputStimuli(presetIndex,inputLevels, environmentOverride);
            // The levels used downstream are the keys the stimulus provider returned, not the
            // caller's list, so only levels the provider supplies get a native target.
            var nativeInputLevels = nativeInputStimuli.Keys.AsReadOnlyList();

	        var nativeTargets = _nalNonLinearNativeTarget.GenerateTarget(side, nativeInputLevels, patientData);

            // Fixed 24-point grid from 150 to 9400 Hz; every native spectrum is interpolated onto
            // it, so all later stages see the same frequencies whatever grid the native component
            // produced.
            var nativeTargetDefinition = new SpectrumDefinition(new[] { 150, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000, 9400 });

            var nalNonLinearNativeFittingTargets = new Dictionary<int, FittingSpectrum>();
	        foreach (var nativeTarget in nativeTargets)
	        {
	            var adaptiveNativeTarget = nativeTarget.Value.AdaptWithInterpolation(nativeTargetDefinition);

	            // The lookup by native level expects the native component to return only levels
	            // that were present in the stimulus dictionary; any other level makes the indexer
	            // throw.
	            var fittingSpectrum = new FittingSpectrum(adaptiveNativeTarget, Bandwidth.ThirdOctave, nativeInputStimuli[nativeTarget.Key],
	                nativeTarget.Key, CouplerMode.Ear, InputStimulusType.Broadband);

                nalNonLinearNativeFittingTargets.Add(nativeTarget.Key, fittingSpectrum);
	        }

	        // Intermediate results are optional: when targetCalculations is null, none are
	        // recorded here or passed on usefully, and the processing chain still runs.
	        if (targetCalculations != null)
	        {
                const string resultSource = "Native target";
                foreach (var fittingSpectrum in nalNonLinearNativeFittingTargets.Values)
                {
                    // Each native spectrum is recorded as the third-octave output spectrum under
                    // its input level category, so that category must already exist in
                    // targetCalculations.
                    targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(fittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave), resultSource);
                }
	        }
			var finalNalNonLinearTargets = PerformNalNonLinearProcessing(
				side, presetIndex, binauralCorrection, airBoneGapCorrectionPercentage, couplerMode, levelUnit,
				inputStimulusType, maxTarget, nalNonLinearNativeFittingTargets, targetCalculations, environmentOverride);

			// The final spectra are regrouped by input level category; two levels falling into the
			// same category would collide at Add.
			foreach (var fittingSpectrum in finalNalNonLinearTargets)
			{
				target.Add(fittingSpectrum.Value.InputLevelCategory, fittingSpectrum.Value);
			}

			return target;
		}

		#endregion

		#region Private Helper Methods

		private IReadOnlyDictionary<int, Spectrum> GetInputStimuli(int presetIndex, IReadOnlyList<int> inputLevels, EnvironmentName environmentOverride = null)
		{
			// The environment comes from the override when one is given, otherwise from the
			// preset's environment position, so presetIndex must be a valid preset index in that
			// case; the negated flag is what the stimulus provider receives.
			var freeField = environmentOverride != null ? environmentOverride.IsNonAcousticEnvironment : _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;
			// Stimuli are requested on the frequency converter's output definition, the same grid
			// the processing chain converts the targets to.
			return _inputStimulusProviderService.GetThirdOctaveBandwidthInputStimulus(inputLevels, InputStimulusType.Broadband,
				presetIndex, FittingFormulaName, _frequencySetConverter.OutputDefinition, !freeField, true, environmentOverride);
		}

		/// <summary>
		/// Applies the corrections in a fixed sequence: binaural correction, frequency set
		/// conversion, air-bone gap, high-frequency roll-off, non-negative insertion gain, target
		/// offset, low-frequency rule, view conversion and then overlap correction. Reordering
		/// changes which grid and units each stage receives.
		/// </summary>
		private IReadOnlyDictionary<int, FittingSpectrum> PerformNalNonLinearProcessing(Side side, int presetIndex,
			int binauralCorrection, double airBoneGapCorrectionPercentage, CouplerMode couplerMode, LevelUnit levelUnit,
			InputStimulusType inputStimulusType, Spectrum maxTarget,
			Dictionary<int, FittingSpectrum> nalNonLinearNativeFittingTargets, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null)
		{
			// Binaural correction runs first, while the spectra are still on the 24-point native
			// grid.
			var binauralCorrectionTarget = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(nalNonLinearNativeFittingTargets, binauralCorrection);
			var frequencyConvertedTarget = _frequencySetConverter.CreateFrequencySetConvertedTarget(binauralCorrectionTarget, targetCalculations);
			var airBoneGapCorrectedTarget = _airBoneGapCorrector.CreateAirBoneGapCorrectedTarget(frequencyConvertedTarget, side, FittingFormulaName, airBoneGapCorrectionPercentage);
			var highFrequencyAppliedTarget = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(airBoneGapCorrectedTarget, FittingFormulaName, presetIndex, targetCalculations);
			// Non-negative correction comes after roll-off and before the offsets, so later offset
			// and low-frequency stages can still change the gain from that point.
			var insertionGainNonNegativeAppliedTarget = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(highFrequencyAppliedTarget, targetCalculations);
			var targetOffsetAppliedTarget = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(insertionGainNonNegativeAppliedTarget, presetIndex, targetCalculations, environmentOverride);
			var lowFrequencyRuleAppliedTarget = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(targetOffsetAppliedTarget, FittingFormulaName, presetIndex, targetCalculations, environmentOverride);
			var fittingSpectrumSpecifiedTypeTarget = _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(lowFrequencyRuleAppliedTarget, couplerMode, levelUnit, inputStimulusType, maxTarget, presetIndex, FittingFormulaName, targetCalculations, environmentOverride);
			// Overlap correction runs last, on spectra already in the requested coupler, unit and
			// stimulus view, and its output is the method's result.
			return _targetOverlapCorrector.CreateOverlapCorrectedTarget(fittingSpectrumSpecifiedTypeTarget);
		}

		#endregion

		#region Sub Components
		[SubMembersNeedDependencies]
		private readonly INalNonLinearNativeTarget _nalNonLinearNativeTarget;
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
		private readonly ITargetOverlapCorrector _targetOverlapCorrector;
		[SubMembersNeedDependencies]
		private readonly ITargetViewConverter _targetViewConverter;
		#endregion
	}
}
