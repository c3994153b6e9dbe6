/*
 * Supplies the fine-tuning adjustment settings for the streaming input. It reuses the base
 * fine-tuning settings, but takes the MECO controls from the streaming source and files session
 * notes under the first-fit adjustment.
 */
using ProFit.Application.FittingLogicCore;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Meco;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    internal class AudioStreamingFineTuningAdjustmentSettings : FineTuning.FineTuningAdjustmentSettings
    {
        public AudioStreamingFineTuningAdjustmentSettings(IFittingViewModelContext context) : base(context)
        {
        }
        protected override IMecoControls GetMecoControls(IFittingInstrument fi)
        {
            return fi.GetMecoControls(MecoModelInputSource.Streaming);
        }

        protected override FittingLogicCore.SessionNotes.SessionNotesAdjustment SessionNotesAdjustment =>
            FittingLogicCore.SessionNotes.SessionNotesAdjustment.FirstFit;
    }

}
