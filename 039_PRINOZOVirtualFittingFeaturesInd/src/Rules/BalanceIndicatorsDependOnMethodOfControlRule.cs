/*
 * Turns a fixed, non-empty set of balance indicators on or off together. The allowed state depends
 * on two things: whether the CROS device type is Hc327Dw, and whether any user-control gesture
 * sits at a balance-control position. ApplyUserControl acts only when the requested state differs
 * from the current one and also matches what the device and gestures allow. ApplyForceDefaults
 * skips both checks and applies whatever state is allowed. Both paths end in Apply, which pushes
 * the same state and deserializing flag to each indicator in the set.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class BalanceIndicatorsDependOnMethodOfControlRule
    {
        private readonly IUserControlsFeature _userControlsFeature;
        private readonly ICrosFeature _crosFeature;
        
        private readonly IEnumerable<IIndicator> _balanceIndicators;
        
        public BalanceIndicatorsDependOnMethodOfControlRule
        (
            ICrosFeature crosFeature,
            IUserControlsFeature userControlsFeature,
            IEnumerable<IIndicator> BalanceIndicators
        )
        {
            _crosFeature = crosFeature.ThrowIfNull(nameof(crosFeature));
            _userControlsFeature = userControlsFeature;
            _balanceIndicators = BalanceIndicators.ThrowIfNullOrEmpty(nameof(BalanceIndicators));
        }

        /// <summary>
        /// Example: with enable true, no indicator enabled, the device type Hc327Dw and a
        /// balance-control gesture present, every indicator is enabled. Without such a gesture the
        /// call returns with nothing changed.
        /// </summary>
        public void ApplyUserControl(bool enable, bool isDeserializing)
        {
            // A single enabled indicator counts as the whole set being enabled, so a request
            // matching that state does nothing.
            if (enable == BalanceIndicatorsAlreadyEnabled())
                return;

            // A request that disagrees with what the device and gestures permit is ignored, so
            // disabling is also refused while balance control is still possible.
            if (enable != CanEnableBalanceControlIndicators())
                return;
                
            if (enable && !CanEnableBalanceControlIndicators())
                return;

            Apply(enable, isDeserializing);
        }

        public void ApplyForceDefaults()
        {
            var enable = CanEnableBalanceControlIndicators();
            Apply(enable, false);
        }

        private void Apply(bool enable, bool isDeserializing)
        {
            foreach (var indicator in _balanceIndicators)
            {
                indicator.SetEnabledAdjustmentPositionAndState(enable, isDeserializing);
            }
        }

        private bool CanEnableBalanceControlIndicators()
        {
            var supportCROS = _crosFeature?.CrosDeviceType == CrosDeviceType.Hc327Dw;

            // Only the Position of each gesture value is checked; the dictionary keys play no
            // part.
            var balanceControlPresent = _userControlsFeature.Gestures.Values.Any(g => g.Position.IsBalanceControl());

            return supportCROS && balanceControlPresent;
        }
        
        private bool BalanceIndicatorsAlreadyEnabled() => _balanceIndicators.Any(i => i.Enabled.Enabled);
    }
}
