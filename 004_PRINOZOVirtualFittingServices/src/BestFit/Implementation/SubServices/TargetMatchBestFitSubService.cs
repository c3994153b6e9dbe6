/*
 * Forwards target-match requests to the target match service. It chooses TargetMatchDuringBestFit
 * when the context is BestFit and TargetMatchOnly for any other context. ApplyBestFit matches one
 * preset's response, while ApplyStreamingTargetMatch matches the streaming input source instead.
 * The binaural sync key is passed through unchanged in both cases.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Streaming;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.TargetMatch;
using System;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class TargetMatchBestFitSubService : ITargetMatchBestFitSubService
    {
        [NeedsDependency]
        private readonly ITargetMatchService _targetMatchService;
        [NeedsDependency(Required = false)]
        private readonly IStreamingFeature _streamingFeature;

        public void ApplyBestFit(int presetIndex, ITarget target, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null)
        {
            var purpose = targetMatchContext == TargetMatchContext.BestFit ? TargetMatchPurpose.TargetMatchDuringBestFit : TargetMatchPurpose.TargetMatchOnly;
            _targetMatchService.MatchResponseToTarget(presetIndex, target, purpose, targetMatchContext, binauralSyncKey);
        }

        public void ApplyStreamingTargetMatch(ITarget target, TargetMatchContext targetMatchContext, Guid? binauralSyncKey = null)
        {
            // The streaming match is a no-op when the optional streaming feature was not supplied
            // or has no Meco controls.
            if (_streamingFeature?.StreamingMecoControls == null)
            {
                return;
            }

            var purpose = targetMatchContext == TargetMatchContext.BestFit ? TargetMatchPurpose.TargetMatchDuringBestFit : TargetMatchPurpose.TargetMatchOnly;
            _targetMatchService.MatchResponseToTarget(MecoModelInputSource.Streaming, target, purpose, targetMatchContext, binauralSyncKey);
        }
    }
}
