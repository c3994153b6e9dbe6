/*
 * Copies user control settings from a source virtual hearing aid onto the injected destination
 * feature during a swap fit. CopySettingsFrom handles the touch-tone remote control flag, tap
 * sensitivity and the other-side ear-to-ear enable adjustments, then each destination gesture.
 * Gestures are walked from the destination side, so source gestures with no matching destination
 * key are ignored. A gesture's enable, ear-to-ear and position values are copied when the source
 * has that gesture. A position the destination cannot take is replaced by an equivalent function
 * through a two-step fallback. On a rechargeable device, extended press is forced to power off
 * unless the source gesture also offers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class UserControlsSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        #region implicit dependencies

        /// <summary>
        /// These three NeedsDependency fields are never assigned in this class, so CopySettingsFrom
        /// and its helpers rely on them already being set when they run.
        /// </summary>
        [NeedsDependency]
        private readonly IUserControlsFeature _userControlsFeature;

        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        #endregion

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IUserControlsFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // Captured before anything is copied: true when the destination has no gestures at
            // all. It is used only when the source lacks the touch-tone flag. In that case zero
            // gestures gives true and, say, three gestures gives false.
            bool tapControlWasOff = _userControlsFeature.Gestures.Count() == 0;

            // Three outcomes: if both sides have the touch-tone adjustment, it is copied. If only
            // the destination has it, it is enabled and set from tapControlWasOff. If the
            // destination lacks it, nothing changes.
            if (sourceFeature?.IsTouchToneRemoteControlEnabled != null)
            {
                // Destination should always have this adjustment
                if (_userControlsFeature?.IsTouchToneRemoteControlEnabled != null)
                {
                    _userControlsFeature.IsTouchToneRemoteControlEnabled.SwapFromAdjustment(sourceFeature.IsTouchToneRemoteControlEnabled);
                }
            }
            else
            {
                if (_userControlsFeature?.IsTouchToneRemoteControlEnabled != null)
                {
                    _userControlsFeature.IsTouchToneRemoteControlEnabled.Enabled = true;
                    _userControlsFeature.IsTouchToneRemoteControlEnabled.TrySetPosition(tapControlWasOff);
                }
            }
            // Unlike the touch-tone flag, these three are used without null checks, so both
            // features are expected to expose tap sensitivity and both dictionaries.
            _userControlsFeature.TapSensitivity.SwapFromAdjustmentIgnoringEnabled(sourceFeature.TapSensitivity);
            SwapFromReadOnlyDictionaryOtherSideE2EFunctionEnableAdjustments(sourceFeature.OtherSideE2EFunctionEnableAdjustments, _userControlsFeature.OtherSideE2EFunctionEnableAdjustments);
            SwapFromReadOnlyDictionaryGestures(sourceFeature.Gestures, _userControlsFeature.Gestures);
        }

        /// <summary>
        /// Pairs each destination gesture with the source entry of the same key, or with null when
        /// the source has no such gesture. A null source still reaches SetGestureAdjustment, so the
        /// rechargeable extended-press rule can apply; otherwise that gesture is left unchanged.
        /// </summary>
        protected void SwapFromReadOnlyDictionaryGestures(IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> sourceFeatureGestures, IReadOnlyDictionary<UserControlGesture, IGestureAdjustment> gesturesDest)
        {
            foreach (var gestureKeyValue in gesturesDest)
            {
                var destinationGestureAdjustment = gestureKeyValue.Value;
                var sourceGestureAdjustment = sourceFeatureGestures.ContainsKey(gestureKeyValue.Key) ? sourceFeatureGestures[gestureKeyValue.Key] : null;
                SetGestureAdjustment(gestureKeyValue.Key, destinationGestureAdjustment, sourceGestureAdjustment);
            }
        }

        /// <summary>
        /// Handles one gesture in order. The rechargeable extended-press rule runs first. Then,
        /// only when a source exists, the enable flag, the conditional ear-to-ear flag and the
        /// position are copied.
        /// </summary>
        private void SetGestureAdjustment(UserControlGesture destinationGesture, IGestureAdjustment destinationGestureAdjustment, IGestureAdjustment sourceGestureAdjustment)
        {
            #region Special case, extended press is always power off if device is rechargeable

            if (destinationGesture.IsExtendedPress() && _hearingAidConfiguration.IsRechargeable)
            {
                // if we are copying from rechargeable into rechargeable, then we need to verify this gesture had power off enabled, if not we set the value to off and return
                if (sourceGestureAdjustment == null || !sourceGestureAdjustment.PositionMap.OrderedPositions.Contains(UserControlFunction.PowerOff))
                {
                    destinationGestureAdjustment.TrySetPosition(UserControlFunction.PowerOff);
                    return;
                }
            }

            #endregion

            if (sourceGestureAdjustment != null)
            {
                // The source and destination gestures may not have the same capabilities so copy what we can
                // Enable adjustment is always there since it is an adjustment
                destinationGestureAdjustment.EnableAdjustment.SwapFromAdjustmentIgnoringEnabled(sourceGestureAdjustment.EnableAdjustment);

                // The ear-to-ear enable is copied only when the wireless configuration reports a
                // paired aid and the device type is not part of a CROS system; otherwise the
                // destination keeps its own ear-to-ear setting.
                if (_fittingConfigurationFeature.WirelessConfiguration.IsAidPaired() &&
                    !_hearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem())
                {
                    // The e2e enable adjustment is always there since it is an adjustment
                    destinationGestureAdjustment.EarToEarAdjustment.SwapFromAdjustmentIgnoringEnabled(sourceGestureAdjustment.EarToEarAdjustment);
                }

                CopyGestureAdjustmentPosition(destinationGestureAdjustment, sourceGestureAdjustment);
            }
        }

        /// <summary>
        /// Picks the destination position in three steps. First, the source's position, if the
        /// destination map contains it and marks it enabled; it is set even if the gesture itself
        /// is disabled. Second, nothing, when the map has a single entry. Third, the group-based
        /// fallback below.
        /// </summary>
        private static void CopyGestureAdjustmentPosition(IGestureAdjustment destinationGestureAdjustment, IGestureAdjustment sourceGestureAdjustment)
        {
            if (destinationGestureAdjustment.PositionMap.ContainsPosition(sourceGestureAdjustment.Position) && destinationGestureAdjustment.PositionMap[sourceGestureAdjustment.Position].Enabled)
            {
                destinationGestureAdjustment.SetPositionEvenIfDisabled(sourceGestureAdjustment.Position);
            }
            else if (destinationGestureAdjustment.PositionMap.Count == 1)
            {
                // Only option is Off
                return;
            }
            else
            {
                // Tries the first function and turns to the second only when TrySetPosition
                // returns false; the result of the second attempt is not checked.
                Action<UserControlFunction, UserControlFunction> GetDefaultFunction = (firstDefaultPosition, secondDefaultPosition) =>
                {
                    if (!destinationGestureAdjustment.TrySetPosition(firstDefaultPosition))
                    {
                        destinationGestureAdjustment.TrySetPosition(secondDefaultPosition);
                    }
                };

                // Need to map equivalent gestures:
                //      Balance -> Balance, Then BalanceSprinkler
                //      Volume -> Volume, Then VolumeSprinklerDecrease
                //      Tinnitus -> Tinnitus, Then TinnitusSprinklerDecrease
                //      AccessoryVolume -> AccessoryVolume, Then AccessoryVolumeSprinklerDecrease
                //      Power Off -> Power Off, Then Disabled (There is no "Power On")
                //      PVA -> PVA, Then Disabled
                //      Tap -> Disabled, Then Disabled
                //      Short Press -> Memory, Then Disabled
                //      Extended Press -> Power Off, Then Disabled
                //      E2E functionality is copied independently!

                if (sourceGestureAdjustment.Position.IsBalanceControl())              // Balance, BalanceUp, BalanceDown
                {
                    GetDefaultFunction(UserControlFunction.Balance, UserControlFunction.BalanceSprinkler);
                }
                else if (sourceGestureAdjustment.Position.IsVolumeControl())         // Volume, VolumeUp, VolumeDown
                {
                    GetDefaultFunction(UserControlFunction.Volume, UserControlFunction.VolumeSprinklerDecrease);
                }
                else if (sourceGestureAdjustment.Position.IsTinnitusLevelControl())     // Tinnitus, TinnitusUp, TinnitusDown
                {
                    GetDefaultFunction(UserControlFunction.Tinnitus, UserControlFunction.TinnitusSprinklerDecrease);
                }
                else if (sourceGestureAdjustment.Position.IsAccessoryVolume())         // AccessoryVolume, AccessoryVolumeUp, AccessoryVolumeDown
                {
                    GetDefaultFunction(UserControlFunction.AccessoryVolume, UserControlFunction.AccessoryVolumeSprinklerDecrease);
                }
                else if (!destinationGestureAdjustment.PositionMap.OrderedPositions.Contains(UserControlFunction.PowerOff) && sourceGestureAdjustment.Position.IsPowerOff())
                {
                    GetDefaultFunction(UserControlFunction.Disabled, UserControlFunction.Disabled);
                }
                else if (sourceGestureAdjustment.Position.IsPersonalVoiceAssistant())
                {
                    GetDefaultFunction(UserControlFunction.PersonalVoiceAssistant, UserControlFunction.Disabled);
                }
                else if (sourceGestureAdjustment.UserControlGesture == UserControlGesture.GestureTap)
                {
                    GetDefaultFunction(UserControlFunction.Disabled, UserControlFunction.Disabled);
                }
                else if (sourceGestureAdjustment.UserControlGesture == UserControlGesture.GestureShortPress)
                {
                    GetDefaultFunction(UserControlFunction.Memory, UserControlFunction.Disabled);
                }
                else if (sourceGestureAdjustment.UserControlGesture == UserControlGesture.GestureExtendedPress)
                {
                    GetDefaultFunction(UserControlFunction.PowerOff, UserControlFunction.Disabled);
                }
                else
                {
                    // Reached for a gesture other than tap, short press or extended press whose
                    // function fits no group; the exception propagates out of CopySettingsFrom.
                    throw new ArgumentException("Unknown user control function group.");
                }   // end else
            } // end else
        }

        /// <summary>
        /// Copies each destination ear-to-ear enable flag from the source entry with the same key,
        /// ignoring enabled state. Keys present on only one side are skipped, and the destination
        /// value stays unchanged.
        /// </summary>
        protected static void SwapFromReadOnlyDictionaryOtherSideE2EFunctionEnableAdjustments(IReadOnlyDictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>> otherSideE2EFunctionEnableAdjustmentsSource, IReadOnlyDictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>> otherSideE2EFunctionEnableAdjustmentsDest)
        {
            foreach (var otherSideE2ERequestKeyValue in otherSideE2EFunctionEnableAdjustmentsDest)
            {
                if (otherSideE2EFunctionEnableAdjustmentsSource.ContainsKey(otherSideE2ERequestKeyValue.Key))
                {
                    otherSideE2ERequestKeyValue.Value.SwapFromAdjustmentIgnoringEnabled(otherSideE2EFunctionEnableAdjustmentsSource[otherSideE2ERequestKeyValue.Key]);
                }
            }
        }
    }
}
