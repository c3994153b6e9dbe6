using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
	/// <summary>
	/// One generator exists per fitting formula, which FittingFormulaName identifies.
	/// </summary>
	public interface ITargetGenerator
	{
		FittingFormulaName FittingFormulaName { get; }

		/// <summary>
		/// Generate a fully formed target.
		/// </summary>
		/// <param name="inputLevels">In dB SPL</param>
		/// <param name="maxTarget">The maximum output level. Used for Gain limit. In dB SPL</param>
		/// <param name="targetCalculations">Stores calculations during computation</param>
		/// <param name="environmentOverride">Null for current environment or the environment name to override with.</param>
		ITarget GenerateTarget(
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
			EnvironmentName environmentOverride = null);
	}
}
