/*
 * Decides whether the tinnitus step size, attenuation limit and reserve output adjustments are
 * enabled, and moves their positions when that state flips. Apply computes the target state from
 * user controls, feature presets and the phone-app flag. It compares that target with the
 * adjustments' current enabled state and writes it to all three. On an off-to-on or on-to-off
 * change outside deserialization, it writes fixed positions inside a tinnitus transaction. A last
 * check can disable step size again afterwards.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class TinnitusVolumeControlAdjustmentsEnableRule
    {
        private readonly ITinnitusFeature _tinnitusFeature;
        private readonly IUserControlsFeature _userControlsFeature;
        private readonly bool _tinnitusVolumeCanBeControlledByPhoneApp;
        private readonly ITinnitusTransactionAccess _tinnitusTransactionAccess;

        public TinnitusVolumeControlAdjustmentsEnableRule(ITinnitusFeature tinnitusFeature, IUserControlsFeature userControlsFeature,
                                                          ITinnitusTransactionAccess tinnitusTransactionAccess, bool tinnitusVolumeCanBeControlledByPhoneApp)
        {
            _tinnitusFeature = tinnitusFeature.ThrowIfNull(nameof(tinnitusFeature));
            _userControlsFeature = userControlsFeature;
            _tinnitusVolumeCanBeControlledByPhoneApp = tinnitusVolumeCanBeControlledByPhoneApp;
            _tinnitusTransactionAccess = tinnitusTransactionAccess.ThrowIfNull(nameof(tinnitusTransactionAccess));
        }

        public void Apply(bool isDeserializing)
        {
            var parameterIsEnabled = ShouldTinnitusVolumeControlAdjustmentsBeEnabled();
            // This is true if any of the three is enabled, not all. That way, StepSize being
            // forced off by the digital rotary check at the end does not make the next call look
            // like a fresh off-to-on change.
            var adjustmentsAlreadyEnabled = _tinnitusFeature.StepSize.Enabled
                                            || _tinnitusFeature.ReserveOutput.Enabled
                                            || _tinnitusFeature.AttenuationLimit.Enabled;

            _tinnitusFeature.StepSize.Enabled = parameterIsEnabled;
            _tinnitusFeature.AttenuationLimit.Enabled = parameterIsEnabled;
            _tinnitusFeature.ReserveOutput.Enabled = parameterIsEnabled;

            //control adjustments set to their default position if they are turned on by a parameter change
            if (parameterIsEnabled && !adjustmentsAlreadyEnabled && !isDeserializing)
            {
                // Both position writes are skipped while deserializing, so positions loaded with
                // the settings are not replaced.
                SetVolumeControlAdjustmentsToDefaultPosition();
            }

            //control adjustments set to their initial position when enable parameter gets changes to off
            if (!parameterIsEnabled && adjustmentsAlreadyEnabled && !isDeserializing)
            {
                SetVolumeControlAdjustmentsToInitialPosition();
            }

            //StepSize cannot be controlled by the PA when the digital rotary is controlling it.
            if (_tinnitusFeature.ShouldFollowDigitalRotaryRules)
            {
                _tinnitusFeature.StepSize.Enabled = false;
            }
        }

        private void SetVolumeControlAdjustmentsToInitialPosition()
        {
            using (_tinnitusTransactionAccess.BeginTinnitusTransaction())
            {
                // By this point Apply has already disabled all three adjustments, so each write
                // goes through the helper that enables the adjustment temporarily.
                SetAdjustmentPositionEvenIfDisabled(_tinnitusFeature.StepSize, 2);
                SetAdjustmentPositionEvenIfDisabled(_tinnitusFeature.AttenuationLimit, -2);
                SetAdjustmentPositionEvenIfDisabled(_tinnitusFeature.ReserveOutput, 0);
            }
        }

        /// <summary>
        /// Turns the adjustment on around the position write, then restores whatever Enabled value
        /// it had before, so the caller's enabled state is unchanged afterwards.
        /// </summary>
        private static void SetAdjustmentPositionEvenIfDisabled(IAdjustment<int> adjustment, int position)
        {
            var currentEnabled = adjustment.Enabled;
            adjustment.Enabled = true;
            adjustment.Position = position;
            adjustment.Enabled = currentEnabled;
        }

        private void SetVolumeControlAdjustmentsToDefaultPosition()
        {
            using (_tinnitusTransactionAccess.BeginTinnitusTransaction())
            {
                // These writes go straight to Position because Apply has just enabled all three.
                // The reserve output default comes from the feature rather than a constant.
                _tinnitusFeature.StepSize.Position = 2;
                _tinnitusFeature.AttenuationLimit.Position = -6;
                _tinnitusFeature.ReserveOutput.Position = _tinnitusFeature.GetDefaultReserveOutputPosition();
            }
        }

        private bool ShouldTinnitusVolumeControlAdjustmentsBeEnabled()
        {
            // The constructor accepts a null user controls feature, so without one both
            // user-control checks are skipped.
            if (_userControlsFeature != null)
            {
                // ContainsKey is checked first, so a missing other-side entry counts as off
                // instead of throwing on the indexer.
                if (_userControlsFeature.IsUserControlTypeEnabled(UserControlFunctionType.TinnitusLevel) ||
                    (_userControlsFeature.OtherSideE2EFunctionEnableAdjustments.ContainsKey(UserControlOtherSideE2EFunction.TinnitusLevel) &&
                     _userControlsFeature.OtherSideE2EFunctionEnableAdjustments[UserControlOtherSideE2EFunction.TinnitusLevel].Position))
                {
                    return true;
                }
            }

            //NA-5074: Due to new licensing model (using audiosense for device/app licensing), don't use user controls
            if (_tinnitusFeature.FeaturePresets.Any(a => a.IsStimulusEnabled()))
            {
                // This is reached only when no user control enables the adjustments and at least
                // one preset has the stimulus on. A null user controls feature or touch-tone
                // adjustment falls back to false, leaving the phone-app flag to decide.
                return _tinnitusVolumeCanBeControlledByPhoneApp || (_userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position ?? false);
            }

            // With no preset that has the stimulus enabled, the adjustments stay disabled.
            return false;
        }
    }
}
