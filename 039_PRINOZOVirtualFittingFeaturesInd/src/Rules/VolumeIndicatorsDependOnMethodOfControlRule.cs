/*
 * Decides which volume control indicators are on. ApplyUserControl handles a request to switch
 * them, and ApplyForceDefaults resets them from whatever can currently control the volume. Both
 * end in Apply, which gives each indicator its own state from the requested value, the indicator's
 * event and the volume control scheme. Apply writes that state through
 * SetEnabledAdjustmentPositionAndState.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// Enables the volume control indicators when something can control the volume: a user control, the other side's
    /// volume function, a BLE accessory or the touch tone remote. Which of them follows the volume control scheme as in
    /// <see cref="EnableUserControlIndicatorsRule"/>.
    /// </summary>
    public class VolumeIndicatorsDependOnMethodOfControlRule
    {
        private readonly IIndicatorsFeature _indicatorsFeature;
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IUserControlsFeature _userControlsFeature;
        private readonly IBleAccessoriesFeature _bleAccessoriesFeature;
        private readonly IEnumerable<IIndicator> _volumeControlIndicators;

        public VolumeIndicatorsDependOnMethodOfControlRule(
            IIndicatorsFeature indicatorsFeature,
            IVolumeControlFeature volumeControlFeature,
            IUserControlsFeature userControlsFeature,
            IBleAccessoriesFeature bleAccessoriesFeature,
            IEnumerable<IIndicator> volumeControlIndicators)
        {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            _volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _volumeControlIndicators = volumeControlIndicators.ThrowIfNullOrEmpty(nameof(volumeControlIndicators));
            // These two may be null. A null user controls feature counts as no control, while a
            // non-null BLE accessories feature alone is enough to allow the indicators.
            _userControlsFeature = userControlsFeature;
            _bleAccessoriesFeature = bleAccessoriesFeature;
        }

        /// <summary>
        /// Requests that are already satisfied, or that disagree with what the controls allow, are ignored.
        /// </summary>
        public void ApplyUserControl(bool enable, bool isDeserializing)
        {
            // Already enabled means any single indicator is on, so a request to enable while one
            // is on is dropped.
            if (enable == VolumeIndicatorsAlreadyEnabled())
                return;

            // With nothing able to control the volume, enable=true is dropped; with something able
            // to, enable=false is dropped.
            if (enable != CanEnableVolumeControlIndicators())
                return;

            Apply(enable, isDeserializing);
        }

        public void ApplyForceDefaults()
        {
            // Not a deserialization, so false is passed on.
            Apply(CanEnableVolumeControlIndicators(), false);
        }

        private void Apply(bool enable, bool isDeserializing)
        {
            // False when the scheme adjustment is null.
            var vcSchemeIs2 = _indicatorsFeature.VolumeControlSchemeAdjustment?.Position == IndicatorVolumeControlScheme.Scheme2;
            foreach (var indicator in _volumeControlIndicators)
            {
                var shouldEnable = enable;
                // When disabling, every indicator is turned off whatever its type; events other
                // than the three below follow enable unchanged.
                if (shouldEnable)
                {
                    if (indicator.IndicatorType == IndicatorEvent.VCIncrease)
                    {
                        // Example: scheme 2 with zero upward steps leaves VCIncrease off, VCSteps
                        // off and VCDecrease on. Outside scheme 2, VCSteps is the only one of the
                        // three that is on.
                        shouldEnable = vcSchemeIs2 && _volumeControlFeature.NumberOfUsableStepsUpward > 0;
                    }
                    else if (indicator.IndicatorType == IndicatorEvent.VCSteps)
                    {
                        shouldEnable = !vcSchemeIs2;
                    }
                    else if (indicator.IndicatorType == IndicatorEvent.VCDecrease)
                    {
                        shouldEnable = vcSchemeIs2;
                    }
                }

                indicator.SetEnabledAdjustmentPositionAndState(shouldEnable, isDeserializing);
            }
        }

        private bool CanEnableVolumeControlIndicators()
        {
            // Each check is null-safe and counts as false when the user controls feature or its
            // setting is missing.
            var isUserControl = _userControlsFeature?.IsControllingVolume ?? false;
            var isOtherSideVolume = _userControlsFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Volume) == true;
            var isTouchToneRemoteControlEnabled = _userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position == true;
            return isUserControl || isOtherSideVolume || isTouchToneRemoteControlEnabled || _bleAccessoriesFeature != null;
        }

        private bool VolumeIndicatorsAlreadyEnabled() => _volumeControlIndicators.Any(i => i.Enabled.Enabled);
    }
}
