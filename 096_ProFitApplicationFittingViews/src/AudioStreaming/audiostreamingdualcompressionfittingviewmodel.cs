/*
 * Streaming variant of the dual-compression fitting view model, created by the streaming
 * fine-tuning tables. Each override fixes the model input source to streaming: the MECO controls,
 * the modeled response curves and the maximum-output curves.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning.TablesView;
using ProFit.Controls.General.WPF;
using PRINOZO.Common.EAModel;
using PRINOZO.Fitting.Services;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    internal class AudioStreamingDualCompressionFittingViewModel : DualCompressionFittingViewModel
    {
        public AudioStreamingDualCompressionFittingViewModel(FineTuningTablesViewModel parentVM, UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, FineTuningSelectionManager fineTuningSelectionManager) : base(parentVM, upDownBinauralAdjustmentViewModel, fineTuningSelectionManager, true)
        {
        }

        protected override MecoModelInputSource GetMecoControlsSource()
        {
            return MecoModelInputSource.Streaming;
        }

        protected override IResponseSpectrums GetResponseSpectrums(IFittingInstrument fi)
        {
            IResponseSpectrums outputSpectrums;
            // The curve type follows the fitting's level unit. LevelUnit.Gain yields gain
            // spectrums, and any other unit yields output spectrums; both come from the streaming
            // source.
            if (fi.ModelAndTargetParameters.LevelUnit == LevelUnit.Gain)
            {
                outputSpectrums =
                    fi.GetModelCurves<ModelGainSpectrums>(MecoModelInputSource.Streaming, false);
            }
            else
            {
                outputSpectrums =
                    fi.GetModelCurves<ModelOutputSpectrums>(MecoModelInputSource.Streaming, false);
            }

            return outputSpectrums;
        }

        protected override IModelGainSpectrums GetMaxOutputSinusoidSpectrums(IFittingInstrument fi)
        {
            // Each of the soft, average and loud input levels from the fitting parameters is
            // passed through GetValidInputLevel for the streaming source. The spectrums are then
            // built from the levels that call returns.
            IModelingResponseService resMgr = fi.VirtualHearingAid.GetComponent<IModelingResponseService>();
            int softLevel = resMgr.GetValidInputLevel(fi.ModelAndTargetParameters.SoftInputLevel, MecoModelInputSource.Streaming);
            int averageLevel = resMgr.GetValidInputLevel(fi.ModelAndTargetParameters.AverageInputLevel, MecoModelInputSource.Streaming);
            int loudLevel = resMgr.GetValidInputLevel(fi.ModelAndTargetParameters.LoudInputLevel, MecoModelInputSource.Streaming);

            // The result models maximum output at those three levels, using an MPO stimulus in
            // real-ear coupler mode.
            return new ModelGainSpectrums(fi.VirtualHearingAid,
                MecoModelInputSource.Streaming,
                InputStimulusType.MPO,
                CouplerMode.RealEar,
                softLevel,
                averageLevel,
                loudLevel);
        }
    }
}
