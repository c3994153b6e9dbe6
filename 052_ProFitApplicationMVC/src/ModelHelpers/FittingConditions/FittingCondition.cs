/*
 * Base for fitting conditions. It holds the audiogram composer, which must not be null, and the
 * initial session save model, which may be null. It declares the per-side queries each concrete
 * condition answers. A conflict check for a given side goes straight to the composer, and cloud
 * information is null unless a subclass overrides it.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.MVC.Controllers;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public abstract class FittingCondition : IFittingCondition
    {
        public abstract IMarketedHearingAidController GetMarketedHearingAidController(Side side);
        public abstract FittingInstrumentSource GetContextInitializeInstrumentSource(Side side);
        
        public abstract RealTimeCaptureCollection GetCapturedRealTimeData(Side side);
        public abstract IFittingStateSerializer GetFittingStateSerializer(Side side);
        public abstract bool WasSideOriginallyLive(Side side);
        public abstract bool IsAudiometerAllowedAsDefaultView { get; }

        public FittingCondition(IAudiogramComposer audiogramComposer, SessionSaveModel initialSessionSaveModel)
        {
            AudiogramComposer = audiogramComposer.ThrowIfNull(nameof(audiogramComposer));
            InitialSessionSaveModel = initialSessionSaveModel;
        }

        /// <summary>
        /// Does nothing here. Conditions that span both sides, such as the binaural one, override
        /// it to reach each side.
        /// </summary>
        public virtual void CheckForAudiogramConflict(AudiogramConflictResolution? resolutionToApply)
        {
        }

        public virtual void CheckForAudiogramConflict(Side side, AudiogramConflictResolution? resolutionToApply)
        {
            AudiogramComposer.CheckForAudiogramConflict(side, resolutionToApply);
        }

        public virtual FittingInstrumentCloudInformation GetCloudInformation(Side side, ICloudServiceManager cloudServiceManager)
        {
            return null;
        }

        public SessionSaveModel InitialSessionSaveModel { get; }

        public IAudiogramComposer AudiogramComposer { get; }
    }
}
