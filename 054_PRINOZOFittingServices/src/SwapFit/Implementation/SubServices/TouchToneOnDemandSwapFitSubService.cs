using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    /// <summary>
    /// Copies the touch tone enabled flag and, when both devices have it, the lock code.
    /// </summary>
    public class TouchToneOnDemandSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly ITouchToneOnDemandFeature _touchToneOnDemandFeature;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<ITouchToneOnDemandFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            _touchToneOnDemandFeature.IsTouchToneOnDemandEnabled.SwapFromAdjustment(sourceFeature.IsTouchToneOnDemandEnabled, false);

            // If both adjustments exist, also transfer code. This isn't important for display,
            // but we might as well be preserving settings in case a user turns the setting on later.
            if (_touchToneOnDemandFeature.IsTouchToneOnDemandEnabled != null && sourceFeature.IsTouchToneOnDemandEnabled != null)
            {
                _touchToneOnDemandFeature.TouchToneLockCode = sourceFeature.TouchToneLockCode;
            }
        }
    }
}
