/*
 * Decides whether the reset-volume-on-preset-change adjustment can be edited by setting its
 * Enabled flag from three sources. The constructor stores the adjustment and the two feature
 * objects. Apply reads their state each time it runs, so it must be called again after they
 * change.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class EnableIsResetVolumeOnPresetChangeEnabledRule
    {
        #region Constructors

        public EnableIsResetVolumeOnPresetChangeEnabledRule(
            IAdjustment<bool> isResetVolumeOnPresetChangeEnabled,
            IUserControlsFeature userControlsFeature,
            IEnvironmentsFeature environmentsFeature)
        {
            _isResetVolumeOnPresetChangeEnabled = isResetVolumeOnPresetChangeEnabled.ThrowIfNull(nameof(isResetVolumeOnPresetChangeEnabled));
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            // The user controls feature may be null; Apply then treats both of its conditions as
            // false instead of throwing.
            _userControlsFeature = userControlsFeature;
        }

        #endregion

        #region Public Methods

        public void Apply()
        {
            bool hasVolumeControlButton = _userControlsFeature?.IsUserControlTypeEnabled(UserControlFunctionType.VolumeButtons) ?? false;
            bool isTouchToneRemoteControlEnabled = _userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position ?? false;
            bool hasAnyAutomaticPresets = _environmentsFeature.FeaturePresets.Any(x => x.Environment.Position.IsAutomaticEnvironment);

            // The flag is on if any one source holds. For example, no volume buttons and
            // touch-tone off, but one automatic preset, gives true. An empty preset list counts as
            // false.
            _isResetVolumeOnPresetChangeEnabled.Enabled = hasVolumeControlButton || isTouchToneRemoteControlEnabled || hasAnyAutomaticPresets;
        }

        #endregion

        #region Private Fields

        private readonly IAdjustment<bool> _isResetVolumeOnPresetChangeEnabled;
        private readonly IUserControlsFeature _userControlsFeature;
        private readonly IEnvironmentsFeature _environmentsFeature;

        #endregion
    }
}
