/*
 * A dual-compression fine-tuning view model that takes every model query from the current
 * instrument's star-normal preset and hides the CR/MPO toggle. The preset index is turned into a
 * model input source for the controls, the response curves and the maximum-output curves. Response
 * curves are gain spectrums unless the level unit is dBHL, which gives output spectrums instead.
 * Maximum-output curves come from a continuous sweep in RECD coupler mode at soft, average and
 * loud levels, each checked by the modeling service.
 */
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning.TablesView;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	public class AutoRealEarDualCompressionFittingViewModel : DualCompressionFittingViewModel
	{
		/// <summary>
		/// Recomputed on every read from the current fitting instrument's virtual hearing aid, so
		/// it follows instrument changes without any cached state.
		/// </summary>
		private int StarNormalPresetIndex => PresetUtils.GetStarNormalPresetIndex(GetACurrentFittingInstrument().VirtualHearingAid);

		public override bool ShowCRMPOToggleButton => false;

		public AutoRealEarDualCompressionFittingViewModel(FineTuningTablesViewModel parentVM, UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, FineTuningSelectionManager fineTuningSelectionManager)
			: base(parentVM, upDownBinauralAdjustmentViewModel, fineTuningSelectionManager, isStreaming: false)
		{
		}

		protected override MecoModelInputSource GetMecoControlsSource()
		{
			return StarNormalPresetIndex.ToMecoModelInputSource();
		}

		protected override IResponseSpectrums GetResponseSpectrums(IFittingInstrument fi)
		{
			// Any unit other than dBHL gets gain curves; only dBHL gets output curves.
			if (fi.ModelAndTargetParameters.LevelUnit != LevelUnit.dBHL)
			{
				return fi.GetModelCurves<ModelGainSpectrums>(GetMecoControlsSource(), false);
			}
			return fi.GetModelCurves<ModelOutputSpectrums>(GetMecoControlsSource(), false);
		}

		protected override IModelGainSpectrums GetMaxOutputSinusoidSpectrums(IFittingInstrument fi)
		{
			var service = fi.VirtualHearingAid.GetComponent<IModelingResponseService>();
			// Each nominal level is replaced by the level the modeling service returns as valid
			// for the star-normal preset source, so the spectrums below are built from those
			// levels.
			int validInputLevel = service.GetValidInputLevel(fi.ModelAndTargetParameters.SoftInputLevel, StarNormalPresetIndex.ToMecoModelInputSource());
			int validInputLevel2 = service.GetValidInputLevel(fi.ModelAndTargetParameters.AverageInputLevel, StarNormalPresetIndex.ToMecoModelInputSource());
			int validInputLevel3 = service.GetValidInputLevel(fi.ModelAndTargetParameters.LoudInputLevel, StarNormalPresetIndex.ToMecoModelInputSource());
			return new ModelGainSpectrums(fi.VirtualHearingAid, StarNormalPresetIndex.ToMecoModelInputSource(), InputStimulusType.ContinuousSweep, CouplerMode.RECD, validInputLevel, validInputLevel2, validInputLevel3);
		}
	}
}
