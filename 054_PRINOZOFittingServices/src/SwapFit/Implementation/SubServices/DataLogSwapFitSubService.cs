/*
 * Copies the data-logging on/off adjustment from a source hearing aid's data-log feature, and does
 * nothing if the source has none.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.DataLog;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class DataLogSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IDataLogFeature _dataLogFeature;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IDataLogFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // Only this one adjustment is transferred; no presets are involved.
            _dataLogFeature.IsDataLoggingEnabled.SwapFromAdjustment(sourceFeature.IsDataLoggingEnabled);
        }
    }
}
