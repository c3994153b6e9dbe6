/*
 * Decides whether the volume part of the device guide's user-controls section applies and, when it
 * does, builds its text. IsSupported answers yes outright when T2, a paired remote or
 * remote-initiated indicators are in play, and otherwise needs a volume-control function that is
 * assigned to a gesture on some side. BuildSubSection keeps only the right and left gestures whose
 * selected function is volume control and turns them into descriptors through the base class.
 * BuildSubSectionStrings has the base render those descriptors through one of two callbacks, one
 * for a single side and one for binaurally equal settings, and falls back to T2 and accessory text
 * when that yields nothing. Each callback picks a translated template from the switch type, the
 * wired flag, the function and the gesture, and throws NotImplementedException for any combination
 * it does not map.
 */
#nullable enable
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections
{
    /// <summary>
    /// Specialises the base sub-section factory for volume; the base supplies the shared helpers
    /// used below, such as GetGestures, Instruments, SelectionManager and the text builders.
    /// </summary>
    public class VolumeUserControlSubSectionFactory : UserControlSubSectionFactory
    {
        /// <summary>
        /// All arguments go to the base constructor; _accessoriesViewModel and
        /// _showIndicatorsInitiatedFromRemote, which IsSupported reads, are not declared in this
        /// class and so come from the base.
        /// </summary>
        public VolumeUserControlSubSectionFactory(UserControlsSectionViewModel? parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote) : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
        {
        }

        /// <summary>
        /// Supported when an instrument has T2 enabled or a remote is used; otherwise when volume control
        /// is available and assigned to a gesture on either side
        /// </summary>
        public override bool IsSupported
        {
            get
            {
                // The gesture checks below run only when no instrument has T2 enabled, no remote
                // is paired and indicators are not initiated from a remote; if any one of those
                // three holds, control skips to the final return true.
                if (!Instruments.Any(x => IsT2Enabled(x.VirtualHearingAid)) &&
                    !_accessoriesViewModel.IsRemoteControlPaired && !_showIndicatorsInitiatedFromRemote)
                {
                    // SelectionManager may be null, and comparing with true makes a null manager
                    // count as having no volume-control function, which leads to return false.
                    if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.VolumeControl) == true)
                    {
                        // Right gestures are checked first; if none is volume control, the answer
                        // depends only on the left side. For example, a volume gesture on the left
                        // only still gives true.
                        if (!GetGestures(Side.Right).Any(x => x.SelectedFunction.IsVolumeControl()))
                            return GetGestures(Side.Left).Any(x => x.SelectedFunction.IsVolumeControl());

                        return true;
                    }

                    return false;
                }

                return true;

            }
        }

        /// <summary>
        /// Returns whatever BuildSubSectionStrings returns, which is null when neither the gesture
        /// text nor the T2 and accessory fallbacks produce any text.
        /// </summary>
        public override DeviceGuideSubSectionViewModel BuildSubSection()
        {
            // The header uses the accessory-volume string only when SelectionManager is present
            // and reports SupportsAccessoryVolumeFunction; a null manager or false gives the T2
            // volume-control header.
            var section = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.Volume,
                Header = SelectionManager?.SupportsAccessoryVolumeFunction == true
                    ? DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_AccessoryVolume)
                    : DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_T2VolumeControl)
            };

            // This holds the right-or-mono gestures; it is passed as the first
            // side to match the left list.
            var right = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsVolumeControl());
            // Same filter as the right side, so gestures bound to other functions never reach the
            // descriptor list.
            var left = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsVolumeControl());
            // Pairing the two filtered lists into UserControlAttributes is done by the base
            // method; this class only consumes the resulting descriptors.
            var descriptors = BuildListOfGestureDescriptors(right, left);

            return BuildSubSectionStrings(section, descriptors);
        }

        /// <summary>
        /// Fills in and returns the section object it was given rather than creating a new one.
        /// </summary>
        protected override DeviceGuideSubSectionViewModel? BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();

            // The base builder receives both callbacks, so it decides per descriptor whether the
            // one-side or the binaurally equal wording is used; either callback can throw for an
            // unmapped combination.
            sb.Append(BuildTextFromUserControlAttributes(
                descriptors,
                CreateSubSectionStringsForOneSide,
                CreateSubSectionStringsForBinaurallyEqualSettings));

            // An empty builder here means no gesture produced text, so the T2 and accessory
            // wording for volume control is tried instead.
            if (sb.Length == 0)
            {
                sb.Append(BuildT2Text(UserControlFunctionType.VolumeControl));
                sb.Append(BuildAccessoriesText(UserControlFunctionType.VolumeControl));
            }

            // Still empty after the fallbacks means there is nothing to show, and null tells the
            // caller to omit the sub-section.
            if (sb.Length == 0)
                return null;

            section.Text = sb.ToString();
            // _textToBold is an inherited field copied as it stands; this method does not fill it.
            section.TextToBold = _textToBold;
            return section;
        }

        /// <summary>
        /// Produces one sentence for a volume setting that is the same on both aids; side names are
        /// lowercased so they can be inserted into the middle of a template.
        /// </summary>
        protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {

            var leftSide = GetLowercaseSideString(FittingSide.Left);
            var rightSide = GetLowercaseSideString(FittingSide.Right);
            // The circuit configuration is looked up for the descriptor's own side, and only its
            // SwitchType is used below.
            var nonCrosConfig = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            var gesture = userControlAttributes.Gesture;
            var function = userControlAttributes.Function;

            var switchType = nonCrosConfig.SwitchType;
            // IsWired is read once into a local for the branching, while the exception messages
            // read the property again.
            Boolean isWired = IsWired;

            String msg;
            // For each SwitchType the case guarded by "when isWired" precedes the unguarded one,
            // because switch cases are tried in order; the unguarded case then handles the same
            // switch type when it is not wired.
            switch (switchType)
            {
                case SwitchType.FourSwitch when isWired:
                    // Exact function matches come before any gesture test, so VolumeUpDown and
                    // VolumeDownUp pick their string whatever the gesture is.
                    if (function == UserControlFunction.VolumeUpDown) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWireHold);
                    else if (function == UserControlFunction.VolumeDownUp) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWireBothSides);
                    else if (gesture.IsShortPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWire_MonoNext);
                    else if (gesture.IsExtendedPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWire_MonoNextHold);
                    else if (gesture == UserControlGesture.GestureRotate) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateWireBothAids);
                    else throw new NotImplementedException($"User Controls: Volume (Binarual) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                // Non-wired four-switch mirrors the wired branch with button wording and adds the
                // two cross-side functions, which the wired branch would reject with an exception.
                case SwitchType.FourSwitch:
                    if (function == UserControlFunction.VolumeUpDown) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonHold);
                    else if (function == UserControlFunction.VolumeDownUp) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonBothSides);
                    else if (gesture.IsShortPress() && function == UserControlFunction.VolumeRightRaiseLeftLower) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnBothAids), rightSide, leftSide);
                    else if (gesture.IsExtendedPress() && function == UserControlFunction.VolumeRightRaiseLeftLower) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnBothAidsHold), rightSide, leftSide);
                    else if (gesture.IsShortPress() && function == UserControlFunction.VolumeLeftRaiseRightLower) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnBothAids), leftSide, rightSide);
                    else if (gesture.IsExtendedPress() && function == UserControlFunction.VolumeLeftRaiseRightLower) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnBothAidsHold), leftSide, rightSide);
                    else if (gesture.IsShortPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButton_MonoNext);
                    else if (gesture.IsExtendedPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButton_MonoNextHold);
                    else if (gesture == UserControlGesture.GestureRotate) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateButtonBothAids);
                    else throw new NotImplementedException($"User Controls: Volume (Binarual) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                // Rocker switches ignore the function and choose by gesture alone: a short press,
                // an extended press or a rotation, with any other gesture throwing.
                case SwitchType.RemoteControlRocker when isWired: 
                    if (gesture.IsShortPress()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnWireBothAids);
                    else if (gesture.IsExtendedPress()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnWireBothAidsHold);
                    else if (gesture == UserControlGesture.GestureRotate) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateWireBothAids);
                    else throw new NotImplementedException($"User Controls: Volume (Binarual) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                // Same gesture mapping as the wired rocker case, but with button wording instead
                // of wire wording.
                case SwitchType.RemoteControlRocker:
                    if (gesture.IsShortPress()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonBothAids);
                    else if (gesture.IsExtendedPress()) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonBothAidsHold);
                    else if (gesture == UserControlGesture.GestureRotate) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateButtonBothAids);
                    else throw new NotImplementedException($"User Controls: Volume (Binarual) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                default:
                    // Every other switch type supports only the rotate gesture, with the wired
                    // flag choosing between wire and button wording; for example, a short press on
                    // such a switch throws.
                    if (isWired && gesture == UserControlGesture.GestureRotate) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateWireBothAids);
                    else if (!isWired && gesture == UserControlGesture.GestureRotate) msg = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateButtonBothAids);
                    else throw new NotImplementedException($"User Controls: Volume (Binarual) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
            }

            // msg is definitely assigned here because each branch either sets it or throws before
            // the break.
            return msg;
        }

        /// <summary>
        /// Produces one sentence for a volume setting on a single side, following the same decision
        /// tree as the binaural method, with monaural templates that each take the side name as
        /// {0}.
        /// </summary>
        protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
        {

            // The side string comes from the descriptor, so a right-side descriptor inserts the
            // lowercase right label into whichever template is chosen below.
            var side = GetLowercaseSideString(userControlAttributes.Side);
            // As in the binaural method, only SwitchType is taken from the side's circuit
            // configuration.
            var nonCrosConfig = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);
            var gesture = userControlAttributes.Gesture;
            var function = userControlAttributes.Function;

            var switchType = nonCrosConfig.SwitchType;
            Boolean isWired = IsWired;

            String msg;
            switch (switchType)
            {
                case SwitchType.FourSwitch when isWired:
                    // Again VolumeUpDown and VolumeDownUp are matched before any gesture, and each
                    // still receives the side name.
                    if (function == UserControlFunction.VolumeUpDown) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWireOneSide_HoldSingle), side);
                    else if (function == UserControlFunction.VolumeDownUp) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWireOneSide_SingleHoldSingle), side);
                    else if (gesture.IsShortPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWireOneSide_SingleNextMono), side);
                    else if (gesture.IsExtendedPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnPartOfWireOneSide_SingleNextMonoHold), side);
                    else if (gesture == UserControlGesture.GestureRotate) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateWireOneAid), side);
                    else throw new NotImplementedException($"User Controls: Volume (Monaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                // Unlike the binaural branch, the one-side four-switch branch has no cross-side
                // functions, so VolumeRightRaiseLeftLower or VolumeLeftRaiseRightLower reaching
                // here throws unless the sprinkler or rotate tests match first.
                case SwitchType.FourSwitch:
                    if (function == UserControlFunction.VolumeUpDown) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonOneSide_HoldSingle), side);
                    else if (function == UserControlFunction.VolumeDownUp) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonOneSide_SingleHoldSingle), side);
                    else if (gesture.IsShortPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonOneSide_SingleNextMono), side);
                    else if (gesture.IsExtendedPress() && function.IsVolumeControl() &&
                             function.IsSprinkler()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonOneSide_SingleNextMonoHold), side);
                    else if (gesture == UserControlGesture.GestureRotate) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateButtonOneAid), side);
                    else throw new NotImplementedException($"User Controls: Volume (Monaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                // Rocker wording again depends on the gesture alone, using the wire templates for
                // one aid.
                case SwitchType.RemoteControlRocker when isWired: 
                    if (gesture.IsShortPress()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnWireOneAid), side);
                    else if (gesture.IsExtendedPress()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnWireOneAidHold), side);
                    else if (gesture == UserControlGesture.GestureRotate) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateWireOneAid), side);
                    else throw new NotImplementedException($"User Controls: Volume (Monaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                // The non-wired rocker case uses the button one-side templates with the same three
                // gesture outcomes.
                case SwitchType.RemoteControlRocker:
                    if (gesture.IsShortPress()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonOneSide), side);
                    else if (gesture.IsExtendedPress()) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_OnButtonOneSideHold), side);
                    else if (gesture == UserControlGesture.GestureRotate) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateButtonOneAid), side);
                    else throw new NotImplementedException($"User Controls: Volume (Monaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
                default:
                    // Only rotation is mapped for other switch types; the wired flag picks the
                    // wire or button one-aid template.
                    if (isWired && gesture == UserControlGesture.GestureRotate) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateWireOneAid), side);
                    else if (!isWired && gesture == UserControlGesture.GestureRotate) msg = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DG_UC_RotateButtonOneAid), side);
                    else throw new NotImplementedException($"User Controls: Volume (Monaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={nonCrosConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
                    break;
            }

            // Each branch assigns msg or throws, so a returned message is never unset.
            return msg;
        }
    }
}
