using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    /// <summary>
    /// Runs after the CROS sub service so the CROS device type it reads is already the
    /// destination's final value.
    /// </summary>
    public class PowerManagementSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IPowerManagementFeature _powerManagementFeature;

        [NeedsDependency(Required = false)]
        private readonly ICrosFeature _crosFeature;

        public override IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(CrosSwapFitSubService) };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IPowerManagementFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // In performing testing, we recommended a short power-on delay length for R-CIC, and only found
            // a medium power-on delay length for CIC. Extending the default power-on delay matching behavior for R-CIC
            // products would be confusing for clinicians, seeing a power-on delay length that they already set to 
            // short revert back to medium for no reason.
            if (_crosFeature?.GetCrosDeviceType() == CrosDeviceType.CrosRight)
            {
                _powerManagementFeature.PowerOnDelay.SetPositionEvenIfDisabled(PowerOnDelayLength.Short);
            }
            else
            {
                _powerManagementFeature.PowerOnDelay.SwapFromAdjustment(sourceFeature.PowerOnDelay, false);   
            }

            // If Platform does not support Auto Sleep, but exists on source, ignore
            if (sourceFeature.IsAutoSleepEnabled == null &&
                _powerManagementFeature.IsAutoSleepEnabled != null)
            {
                _powerManagementFeature.IsAutoSleepEnabled.SetPositionEvenIfDisabled(false);
            }
            else
            {
                _powerManagementFeature.IsAutoSleepEnabled.SwapFromAdjustment(sourceFeature.IsAutoSleepEnabled, false);
            }
        }
    }
}
