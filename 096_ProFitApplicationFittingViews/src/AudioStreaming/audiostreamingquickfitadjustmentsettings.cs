/*
 * Quick-fit adjustment settings for audio streaming. MECO controls come from the streaming source,
 * and session notes are filed under the audio-streaming quick-fit feature.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.QuickFit;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Meco;

namespace ProFit.Application.FittingViews.AudioStreaming
{
    public class AudioStreamingQuickFitAdjustmentSettings : QuickFitAdjustmentSettings
    {

        public AudioStreamingQuickFitAdjustmentSettings(IFittingViewModelContext context) : base(context)
        {
        }

        protected override FittingLogicCore.SessionNotes.SessionNotesFeature SessionNotesFeature =>
            FittingLogicCore.SessionNotes.SessionNotesFeature.AudioStreamingQuickFit;

        protected override IMecoControls GetMecoControls(IFittingInstrument fi)
        {
            return fi.GetMecoControls(MecoModelInputSource.Streaming);
        }

        /// <summary>
        /// Returns null instead of a getter, so no occlusion-control adjustment is supplied here.
        /// </summary>
        public override GetFittingAdjustment<int> GetOcclusionControlAdjustment => null;

    }
}
