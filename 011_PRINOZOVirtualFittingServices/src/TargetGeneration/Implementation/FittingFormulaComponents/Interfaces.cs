/*
 * Declares the stages of fitting-target generation. Most stages take a read-only map from int keys
 * to FittingSpectrum and return a map of the same type, so one stage's result can be passed as the
 * next stage's input. Because the input is typed read-only, a stage reports its changes through
 * the map it returns. Many stages also receive a mutable IDictionary of ISpectrumCalculation keyed
 * by InputLevelCategory, where an implementation can record calculations per input level category.
 * Several also take an optional EnvironmentName that defaults to null when omitted.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;


namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
	/// <summary>
	/// Besides the target map, takes the ear side, the fitting formula and the air-bone gap
	/// percentage as a double.
	/// </summary>
	public interface IAirBoneGapCorrector
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateAirBoneGapCorrectedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			Side side,
			FittingFormulaName fittingFormula,
			double airBoneGapPercentage);
	}

	/// <summary>
	/// Takes no side, formula or preset argument, only the map and the calculation record.
	/// </summary>
	public interface ICompressionLimiter
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateCompressionLimitedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations);

	}

	/// <summary>
	/// Four-segment roll-off variant: unlike the three-segment one, it takes a preset index and the
	/// calculation record but no side.
	/// </summary>
	public interface IFourSegmentHighFrequencyRollOffApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreatesHighFrequencyRollOffAppliedTarget(
		   IReadOnlyDictionary<int, FittingSpectrum> input,
		   FittingFormulaName fittingFormulaName,
		   int presetIndex,
		   IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations);
	}

	/// <summary>
	/// Besides converting the map, exposes OutputDefinition, the SpectrumDefinition of its output.
	/// </summary>
	public interface IFrequencySetConverter
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateFrequencySetConvertedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations);

		SpectrumDefinition OutputDefinition { get; }
	}

	/// <summary>
	/// Also exposes its IMaximum2ccGainWithoutEnteringOclCalculator, so callers can reach that
	/// calculator through the applier.
	/// </summary>
	public interface IGainLimitApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> ApplyGainLimit(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			FittingFormulaName fittingFormulaName,
			int presetIndex,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null);

		IMaximum2ccGainWithoutEnteringOclCalculator Maximum2ccGainWithoutEnteringOclCalculator { get; }
	}

	public interface IGainThresholdLimiter
	{
		IReadOnlyDictionary<int, FittingSpectrum> ApplyGainThresholdLimit(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations);
	}

	/// <summary>
	/// Converts to the given InputStimulusType using preset and formula, and is not handed the
	/// calculation record.
	/// </summary>
	public interface IInputStimulusTypeViewConverter
	{
		IReadOnlyDictionary<int, FittingSpectrum> ConvertToInputStimulusTypeView(
			IReadOnlyDictionary<int, FittingSpectrum> inputResults,
			InputStimulusType inputStimulusType,
			int presetIndex,
			FittingFormulaName fittingFormulaName);
	}

	/// <summary>
	/// One of two non-negative insertion gain correctors: this one uses the calculation record,
	/// while IRealEarSplInsertionGainNonNegativeCorrector takes patient data and the formula
	/// instead.
	/// </summary>
	public interface IInsertionGainNonNegativeCorrector
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateInsertionGainNonNegativeTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations
			);
	}

	/// <summary>
	/// Limits against a single maximum-level Spectrum; shares its method name with
	/// IGainLimitApplier.ApplyGainLimit but takes no formula, preset or environment.
	/// </summary>
	public interface ILimitGainToMaximumLevelApplier
	{

		IReadOnlyDictionary<int, FittingSpectrum> ApplyGainLimit(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			Spectrum maximumTargetLevel);
	}

	public interface ILowFrequencyRuleApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateLowFrequencyRuleAppliedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			FittingFormulaName fittingFormulaName,
			int presetIndex,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null);
	}

	/// <summary>
	/// Extends IMatrixChangeListener, so it can be used wherever a matrix change listener is
	/// expected. Returns one Spectrum per int key for a preset. MaximumChannelGain is write-only:
	/// the list is supplied from outside and cannot be read back through this interface.
	/// </summary>
	public interface IMaximum2ccGainWithoutEnteringOclCalculator : IMatrixChangeListener
	{
		IReadOnlyDictionary<int, Spectrum> CalculateMaximum2CCGainWithoutEnteringOcl(
			int presetIndex,
			EnvironmentName environmentOverride = null);

		IReadOnlyList<double> MaximumChannelGain { set; }
	}

	/// <summary>
	/// Music variant of target offsets: unlike ITargetOffsetApplier, it takes no preset index or
	/// environment override.
	/// </summary>
	public interface IMusicTargetOffsetApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateTargetOffsetAppliedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations);
	}

	public interface IRealEarSplInsertionGainNonNegativeCorrector
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateInsertionGainNonNegativeTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			IPatientData patientData,
			FittingFormulaName fittingFormulaName);
	}

	public interface IZenrovioFittingFormulaOffsetApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateOffsetAppliedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			FittingFormulaName fittingFormulaName,
			int presetIndex,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null);
	}

	public interface ITargetOffsetApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateTargetOffsetAppliedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			int presetIndex,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null);
	}

	/// <summary>
	/// The only map stage here that takes nothing but the target map.
	/// </summary>
	public interface ITargetOverlapCorrector
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateOverlapCorrectedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input);
	}

	/// <summary>
	/// Needs both the side and the CouplerMode in addition to preset, formula and the calculation
	/// record.
	/// </summary>
	public interface ITargetVentInteractionMinimizer
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreatesTargetThatMinimizesVentInteraction(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			int presetIndex,
			FittingFormulaName fittingFormulaName,
			Side side,
			CouplerMode couplerMode,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null);
	}

	/// <summary>
	/// Has the widest signature of these stages: coupler mode, level unit, stimulus type and a
	/// maximum-level Spectrum are all given, so a single call can turn targets into the requested
	/// view.
	/// </summary>
	public interface ITargetViewConverter
	{
		IReadOnlyDictionary<int, FittingSpectrum> ConvertFittingSpectrumsToSpecifiedView(
			IReadOnlyDictionary<int, FittingSpectrum> inputResults,
			CouplerMode couplerMode,
			LevelUnit levelUnit,
			InputStimulusType inputStimulusType,
			Spectrum maximumLevel,
			int presetIndex,
			FittingFormulaName fittingFormulaName,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			EnvironmentName environmentOverride = null);
	}

	/// <summary>
	/// Three-segment variant: takes side and formula but, unlike the four-segment one, no preset
	/// index or calculation record.
	/// </summary>
	public interface IThreeSegmentHighFrequencyRollOffApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateHighFrequencyRollOffAppliedTarget(
		   IReadOnlyDictionary<int, FittingSpectrum> input,
		   Side side,
		   FittingFormulaName fittingFormulaName);
	}

	/// <summary>
	/// Works on a single Spectrum rather than a map and returns the adjusted maximum target for the
	/// given formula.
	/// </summary>
	public interface IUncomfortableLevelOffsetApplier
	{
		Spectrum CreateUncomfortableLevelOffsetAppliedMaximumTarget(
			Spectrum input,
			FittingFormulaName fittingFormulaName);
	}

	/// <summary>
	/// Takes only the target map and the side.
	/// </summary>
	public interface IWfaLowFrequencyRollOffApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreateWfaRollOffAppliedTarget(
		   IReadOnlyDictionary<int, FittingSpectrum> input,
		   Side side);
	}

	/// <summary>
	/// The correction is an int, unlike the double percentage taken by IAirBoneGapCorrector.
	/// </summary>
	public interface IBinauralCorrectionApplier
	{
		IReadOnlyDictionary<int, FittingSpectrum> CreatesBinauralCorrectionAppliedTarget(
			IReadOnlyDictionary<int, FittingSpectrum> input,
			int binauralCorrection);
	}

	/// <summary>
	/// Maps one Spectrum to another, with no side, formula or preset input.
	/// </summary>
	public interface IAudiogramSpectrumConverter
	{
		Spectrum ToSpectrum(Spectrum audiogramSpectrum);
	}
}
