/*
 * Forces DNN-based spatial awareness off and disabled whenever a CROS device type other than None
 * is set. With None, Apply leaves the adjustment untouched, so this rule never re-enables it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class DnnBasedSpatialAwarenessEnabledDependsOnCrosModeRule
    {
        private IAdjustment<bool> _dnnBasedSpatialAwarenessAdjustment;
        private ICrosFeature _crosFeature;

        public DnnBasedSpatialAwarenessEnabledDependsOnCrosModeRule(IAdjustment<bool> dnnBaseSpatialAwarenessAdjustment, ICrosFeature crosFeature)
        {
            // Both dependencies are required; a null argument fails in the constructor rather than
            // in Apply.
            _dnnBasedSpatialAwarenessAdjustment = dnnBaseSpatialAwarenessAdjustment.ThrowIfNull(nameof(dnnBaseSpatialAwarenessAdjustment));
            _crosFeature = crosFeature.ThrowIfNull(nameof(crosFeature));
        }

        public void Apply()
        {
            if (_crosFeature.CrosDeviceType != CrosDeviceType.None) {
                _dnnBasedSpatialAwarenessAdjustment.ForcePositionAndDisable(false);
            }
        }
    }
}
