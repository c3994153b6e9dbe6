/*
 * Supplies a dual-compression view model for the Meco tables whose model input source comes from a
 * delegate given by its owner, so the source is read again on each request instead of being fixed
 * at construction. Response spectra depend on the instrument's level unit: output spectra when it
 * is dBSPL, gain spectra otherwise, both for the current preset. Maximum-output spectra use a
 * sinusoid stimulus in 2cc coupler mode, with soft, average and loud levels first passed through
 * the modeling response service for that preset.
 */
using System;
using PRINOZO.Common.EAModel;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
	public class MecoDualCompressionFittingViewModel : DualCompressionFittingViewModel
	{
		/// <summary>
		/// Invoked on every GetMecoControlsSource call, so the result follows whatever the owner
		/// reports at that moment.
		/// </summary>
		private readonly Func<MecoModelInputSource> _getMecoControls;

		public MecoDualCompressionFittingViewModel(FineTuningTablesViewModel parentVM, UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, FineTuningSelectionManager fineTuningSelectionManager, Func<MecoModelInputSource> getMecoControls)
			: base(parentVM, upDownBinauralAdjustmentViewModel, fineTuningSelectionManager, false)
		{
			_getMecoControls = getMecoControls;
		}

		protected override MecoModelInputSource GetMecoControlsSource()
		{
			return _getMecoControls();
		}

		protected override FittingLogicCore.IResponseSpectrums GetResponseSpectrums(FittingLogicCore.IFittingInstrument fi)
		{
			// A dBSPL level unit yields absolute output spectra; any other unit yields gain
			// spectra.
			return fi.ModelAndTargetParameters.LevelUnit == PRINOZO.VirtualFitting.ComponentFramework.Data.LevelUnit.dBSPL ?
				fi.GetModelCurves<FittingLogicCore.ModelOutputSpectrums>(fi.CurrentPresetIndex.ToMecoModelInputSource(), false) :
				fi.GetModelCurves<FittingLogicCore.ModelGainSpectrums>(fi.CurrentPresetIndex.ToMecoModelInputSource(), false);
		}

		protected override FittingLogicCore.IModelGainSpectrums GetMaxOutputSinusoidSpectrums(FittingLogicCore.IFittingInstrument fi)
		{
			var musicPresetIndex = fi.CurrentPresetIndex;
			var meco = fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.IModelingResponseService>();
			// Each of the three levels is run through GetValidInputLevel for the current preset's
			// input source before it reaches the spectrum constructor.
			var softInputLevelBounded = meco.GetValidInputLevel(fi.ModelAndTargetParameters.SoftInputLevel, musicPresetIndex.ToMecoModelInputSource());
			var averageInputLevelBounded = meco.GetValidInputLevel(fi.ModelAndTargetParameters.AverageInputLevel, musicPresetIndex.ToMecoModelInputSource());
			var loudInputLevelBounded = meco.GetValidInputLevel(fi.ModelAndTargetParameters.LoudInputLevel, musicPresetIndex.ToMecoModelInputSource());

			return new FittingLogicCore.ModelGainSpectrums(fi.VirtualHearingAid, musicPresetIndex.ToMecoModelInputSource(), PRINOZO.VirtualFitting.ComponentFramework.Data.InputStimulusType.Sinusoid, PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.Coupler2cc, softInputLevelBounded, averageInputLevelBounded, loudInputLevelBounded);
		}
	}
}
