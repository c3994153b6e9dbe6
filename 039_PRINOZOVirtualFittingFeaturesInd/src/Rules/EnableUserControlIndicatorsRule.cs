/*
 * Enables or disables the user-control-driven indicators (mute, volume control, balance, power
 * off, offline mode and tuning assistant) in the indicators feature. Apply walks every indicator
 * but acts only on those whose type matches the userControlFunctionType passed in, or on all of
 * these types when shouldEnableAllAffectedIndicators is set. Other indicators are left untouched.
 * The user controls and accessories features are optional, and a null one makes its checks false.
 * IsIndicatorManagedByEnableUserControlIndicatorsRule tells callers which function types this rule
 * covers.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    using PRINOZO.Common.Extensions.System;

    public class EnableUserControlIndicatorsRule
    {
        private readonly IIndicatorsFeature _indicatorsFeature;

        private readonly IUserControlsFeature _userControlsFeature;

        private readonly IAccessoriesFeature _accessoriesFeature;

        private readonly IVolumeControlFeature _volumeControlFeature;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Indicators, volume control and hearing aid configuration go through ThrowIfNull. User
        /// controls and accessories may be null.
        /// </summary>
        public EnableUserControlIndicatorsRule(
            IIndicatorsFeature indicatorsFeature,
            IUserControlsFeature userControlsFeature,
            IAccessoriesFeature accessoriesFeature,
            IVolumeControlFeature volumeControlFeature,
            IHearingAidConfiguration hearingAidConfiguration)
        {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            _volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));

            _userControlsFeature = userControlsFeature;
            _accessoriesFeature = accessoriesFeature;
        }

        /// <summary>
        /// With the defaults, None and false, no branch matches, so the call changes nothing.
        /// </summary>
        public void Apply(
            bool isDeserializing,
            UserControlFunctionType userControlFunctionType = UserControlFunctionType.None,
            bool shouldEnableAllAffectedIndicators = false)
        {
            foreach (var indicator in _indicatorsFeature.Indicators.Values)
            {
                if (indicator.IndicatorType == IndicatorEvent.Mute
                    && (userControlFunctionType == UserControlFunctionType.Mute || shouldEnableAllAffectedIndicators))
                {
                    // Mute is enabled if any of four sources offers it: the mute user control, the
                    // other-side mute E2E function, BLE accessory pairing, or the touch tone
                    // remote control.
                    var muteUserControlEnabled = _userControlsFeature?.IsUserControlTypeEnabled(UserControlFunctionType.Mute) == true;
                    var otherSideMuteE2EEnabled = _userControlsFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Mute) == true;
                    var isAccessoryPairingSupported = SupportsBleAccessoryPairing();
                    var isTouchTunePreferenceEnabled = _userControlsFeature?.IsTouchToneRemoteControlEnabled?.Position == true;

                    indicator.SetEnabledAdjustmentPositionAndState(
                        muteUserControlEnabled || otherSideMuteE2EEnabled || isAccessoryPairingSupported || isTouchTunePreferenceEnabled,
                        isDeserializing);
                }
                else if (indicator.IndicatorType.IsVolumeControlIndicator
                    && (userControlFunctionType == UserControlFunctionType.Volume || shouldEnableAllAffectedIndicators))
                {
                    //IF VC scheme is 2 THEN send UP/DOWN (VC Increase/Decrease) indicators, ELSE send VC Steps indicators
                    var vcSchemeIs2 = _indicatorsFeature.VolumeControlSchemeAdjustment?.Position == IndicatorVolumeControlScheme.Scheme2;
                    // Without any volume source, every volume control indicator is disabled. With
                    // one, the three typed cases below choose by scheme, and any other volume
                    // indicator type, such as VCProgrammed, keeps the plain result.
                    var shouldEnable = CanEnableVolumeControlIndicators();

                    if (shouldEnable)
                    {
                        if (indicator.IndicatorType == IndicatorEvent.VCIncrease)
                        {
                            // Example: scheme 2 with zero usable upward steps disables VCIncrease
                            // while VCDecrease stays enabled.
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

                    if (!isDeserializing && indicator.Enabled.Enabled && indicator.IndicatorType == IndicatorEvent.VCProgrammed)
                    {
                        //It is always false unless we are recreating the memory, then this logic sets the correct value - as was being done before refactoring.
                        indicator.Enabled.Position = false;
                    }
                }
                else if (indicator.IndicatorType.IsBalanceIndicator
                    && (userControlFunctionType == UserControlFunctionType.Balance || shouldEnableAllAffectedIndicators))
                {
                    // Balance indicators follow only the balance user control. A null user
                    // controls feature disables them.
                    indicator.SetEnabledAdjustmentPositionAndState(
                        _userControlsFeature?.IsUserControlTypeEnabled(UserControlFunctionType.Balance) == true,
                        isDeserializing);
                    
                    if (!isDeserializing && indicator.Enabled.Enabled && indicator.IndicatorType == IndicatorEvent.BalanceHome)
                    {
                        //Set it to false so it won't get overridden by Electroacoustics
                        indicator.Enabled.Position = false;
                    }
                }
                else if (indicator.IndicatorType == IndicatorEvent.PowerOff
                    && (userControlFunctionType == UserControlFunctionType.PowerOff || shouldEnableAllAffectedIndicators))
                {
                    var userControlEnabled = _userControlsFeature?.IsUserControlTypeEnabled(UserControlFunctionType.PowerOff) ?? false;

                    // Rewritten only when it differs from the current enabled state.
                    if (indicator.Enabled.Enabled != userControlEnabled)
                    {
                        indicator.SetEnabledAdjustmentPositionAndState(userControlEnabled, isDeserializing);
                    }
                }
                else if (indicator.IndicatorType == IndicatorEvent.OfflineMode
                    && (userControlFunctionType == UserControlFunctionType.OfflineMode || shouldEnableAllAffectedIndicators))
                {
                    //Not controlled by UserControlFeature
                    indicator.SetEnabledAdjustmentPositionAndState(true, isDeserializing);
                }
                else if (indicator.IndicatorType == IndicatorEvent.TuningAssistantActivateODAT
                    && (userControlFunctionType == UserControlFunctionType.TuningAssistantActivateODAT || shouldEnableAllAffectedIndicators)
                    && !_hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile))
                {
                    //Not controlled by UserControlFeature
                    //Only set the indicator for non ble aids.
                    var shouldBeEnabled = _userControlsFeature?.IsUserControlTypeEnabled(UserControlFunctionType.TuningAssistantActivateODAT) ?? false;
                    // Applies only when enablement changes. Aids with mobile Bluetooth programming
                    // are excluded by the branch condition and keep their existing state.
                    if (indicator.Enabled.Enabled != shouldBeEnabled)
                    {
                        indicator.SetEnabledAdjustmentPositionAndState(shouldBeEnabled, isDeserializing);
                    }
                }
            }
        }

        /// <summary>
        /// Counts as supported whenever the accessories feature exists and BleAccessories is
        /// non-null, whatever it contains.
        /// </summary>
        private bool SupportsBleAccessoryPairing()
        {
            return _accessoriesFeature?.BleAccessories != null;
        }

        /// <summary>
        /// True if the user controls report volume control, the other-side volume E2E function is
        /// enabled, or BLE accessory pairing is supported. Apply uses this to gate every volume
        /// control indicator.
        /// </summary>
        public bool CanEnableVolumeControlIndicators()
        {
           
            var isUserControl = _userControlsFeature?.IsControllingVolume ?? false;
            var isOtherSideVolume = _userControlsFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Volume) == true;
            var supportsBleAccessoryPairing = SupportsBleAccessoryPairing();
            return isUserControl || isOtherSideVolume || supportsBleAccessoryPairing;
        }

        /// <summary>
        /// Lists exactly the six function types Apply has a branch for. Every other type returns
        /// false.
        /// </summary>
        public static bool IsIndicatorManagedByEnableUserControlIndicatorsRule(UserControlFunctionType userControlFunctionType)
        {
            switch (userControlFunctionType)
            {
                case UserControlFunctionType.Volume:
                case UserControlFunctionType.Balance:
                case UserControlFunctionType.Mute:
                case UserControlFunctionType.PowerOff:
                case UserControlFunctionType.TuningAssistantActivateODAT:
                case UserControlFunctionType.OfflineMode:
                    return true;
                default:
                    return false;
            }
        }
    }
}
