/*
 * Copies the cloud programming enabled setting from the source hearing aid during a swap fit.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.RemoteProgramming;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class RemoteProgrammingSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IRemoteProgrammingFeature _remoteProgrammingFeature;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IRemoteProgrammingFeature>();
            // A source without remote programming leaves the destination's setting as it is rather
            // than resetting it.
            if (sourceFeature == null)
            {
                return;
            }

            // This single adjustment is the only setting carried over.
            _remoteProgrammingFeature.IsCloudProgrammingEnabled.SwapFromAdjustment(sourceFeature.IsCloudProgrammingEnabled, false);
        }
    }
}
