/*
 * Builds the tinnitus-level subsection of the device guide report from the user control gestures
 * of both instruments. IsSupported requires the tinnitus stimulus to be enabled on at least one
 * side. It then needs either a T2 remote set to tinnitus or a gesture that selects a tinnitus
 * level control. BuildSubSection keeps each side's tinnitus gestures, turns them into descriptors
 * through the parent view model, and hands them to BuildSubSectionStrings. The parent then calls
 * back into the one-side or binaurally-equal string method for each descriptor. All instrument,
 * gesture and wiring state is read through the base class from the parent section.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.VirtualFitting.Features;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections;


/// <summary>
/// Factory for the tinnitus subsection used in the device guide report.
/// </summary>
public class TinnitusUserControlSubSectionFactory : UserControlSubSectionFactory
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TinnitusUserControlSubSectionFactory" /> class.
    /// </summary>
    /// <param name="parent">The parent view model for this sub section.</param>
    /// <param name="accessoriesViewModel">The accessories view model.  May be null.</param>
    /// <param name="supportsLEAudioAccessories">A value indicating whether or not user control functions that are supported by Bluetooth accessories can use Bluetooth LE for communication. </param>
    /// <param name="showIndicatorsInitiatedFromRemote">A value indicating whether or not the user control subsection will present attribute texts for remote initiation, if supported by both accessories and hearing instruments.</param>
    public TinnitusUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
        : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
    {
    }

    /// <inheritdoc />
    public override bool IsSupported
    {
        // IsTinnitusEnabled reads TinnitusManager directly, so both LeftFI and RightFI are
        // expected to be present when this getter runs.
        get {
            // tinnitus is disabled no matter what
            if (!IsTinnitusEnabled(LeftFI) && !IsTinnitusEnabled(RightFI))
            {
                return false;
            }

            // If T2 is enabled and one user control function is tinnitus, tinnitus is supported
            if (Instruments.Any(x => IsT2Enabled(x.VirtualHearingAid)) &&
                Instruments.Any(x =>
                {
                    // The two Any calls are independent, so the T2-enabled instrument and the one
                    // reporting a tinnitus remote type need not be the same. For example, T2
                    // enabled only on the left and the tinnitus remote type reported only on the
                    // right still returns true.
                    IVirtualHearingAid vHA = x.VirtualHearingAid;
                    if (vHA is null)
                    {
                        return false;
                    }

                    return vHA.GetComponent<IUserControlsFeature>()?.SupportedT2RemoteType == T2RemoteControlType.Tinnitus;
                }))
            {
                return true;
            }

            // Otherwise fall through to check if user control functions contain tinnitus
            if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.Tinnitus) is true)
            {
                // A null SelectionManager makes the condition null, which is not true, so the
                // getter ends at false. Having tinnitus among the offered functions is not enough:
                // a gesture on the right or left must actually select a tinnitus level control.
                if (GetGestures(Side.Right).Any(x => x.SelectedFunction.IsTinnitusLevelControl()))
                {
                    // If Right side contains a tinnitus function, return supported.
                    return true;
                }
                // Otherwise, the left side must contain a tinnitus function
                return GetGestures(Side.Left).Any(x => x.SelectedFunction.IsTinnitusLevelControl());
            }

            // No user control function controls tinnitus
            return false;

        }
    }

    /// <inheritdoc />
    public override DeviceGuideSubSectionViewModel BuildSubSection()
    {
        // The section and its translated header are created before the enabled check and are
        // discarded if neither side has tinnitus.
        DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel()
        {
            Section = LevelSectionType.Tinnitus,
            Header = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_Header_Subsection_TinnitusLevel)
        };

        bool rightSideTinnitus = IsTinnitusEnabled(RightFI);

        bool leftSideTinnitus = IsTinnitusEnabled(LeftFI);

        if (!leftSideTinnitus && !rightSideTinnitus)
        {
            // Callers must accept a null subsection, which means nothing is added to the report.
            return null;
        }

        // This is a deferred Where query, so the Any calls below and the descriptor builder each
        // enumerate the right gestures again.
        IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsTinnitusLevelControl());
        // Right gestures are kept if the right side has tinnitus enabled. They are also kept when
        // the left side has it enabled and either some right gesture is E2E selected or this is a
        // CROS fitting. For example, right off, left on, no E2E and not CROS gives an empty list.
        var filteredRightGestures = ((rightGestures.Any(x => x.IsE2ESelected) || IsCrosFitting) && leftSideTinnitus) || rightSideTinnitus
            ? rightGestures
            : new List<IGestureViewModel>();

        var leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsTinnitusLevelControl());
        // This mirrors the right-side rule with the sides swapped, so a side whose stimulus is off
        // contributes gestures only through E2E or CROS.
        var filteredLeftGestures = ((leftGestures.Any(x => x.IsE2ESelected) || IsCrosFitting) && rightSideTinnitus) || leftSideTinnitus
            ? leftGestures
            : new List<IGestureViewModel>();

        // The descriptors produced here decide whether each setting is rendered per side or once
        // as binaurally equal.
        IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(filteredRightGestures, filteredLeftGestures);

        return BuildSubSectionStrings(section, descriptors);
    }

    /// <inheritdoc />
    protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
    {
        StringBuilder strBuilder = new StringBuilder();
        // Both override methods are passed as delegates, and the parent picks one of them for each
        // descriptor.
        strBuilder.Append(BuildTextFromUserControlAttributes(
                descriptors,
                CreateSubSectionStringsForOneSide,
                CreateSubSectionStringsForBinaurallyEqualSettings));

        // T2 text is used only as a fallback when no gesture produced any text, so gesture text
        // and T2 text never appear together.
        if (strBuilder.Length == 0)
        {
            strBuilder.Append(BuildT2Text(UserControlFunctionType.Tinnitus));
        }

        // If there is no text to display at this point then do not add the subsection
        if (strBuilder.Length == 0)
        {
            // Null here means neither gestures nor T2 yielded text, so the subsection is dropped
            // even though tinnitus is enabled.
            return null;
        }

        section.Text = strBuilder.ToString();
        // These are the two translated title strings the base constructor prepared, which the
        // report renders in bold when they occur in the text.
        section.TextToBold = _textToBold;
        return section;
    }

    /// <inheritdoc />
    protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
    {
        // Both side names are needed because the rocker texts name the raising side first and the
        // lowering side second.
        string rightSideStr = GetLowercaseSideString(FittingSide.Right);
        string leftSideStr = GetLowercaseSideString(FittingSide.Left);

        CircuitConfiguration circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

        var gesture = userControlAttributes.Gesture;
        var function = userControlAttributes.Function;

        // These locals only alias function inside the when guards and are never read after the
        // switch.
        UserControlFunction f1, f2, f3, f4, f5, f6, f7;
        // Arms are tried top to bottom. UpDown and DownUp match on a three-step switch whatever
        // the gesture. Rocker arms apply only when not wired, while sprinkler arms have wired and
        // unwired texts. A two-step switch ignores wiring and function. Rotate is checked after
        // all of these for any switch type, and every other combination throws. For example, a
        // non-wired three-step short press with TinnitusLeftRaiseRightLower formats the rocker
        // text with the left string before the right.
        string retval = (circuitConfiguration.SwitchType, IsWired) switch
        {
            (SwitchType.ThreeStep, false) when function == UserControlFunction.TinnitusUpDown => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusUpDown),
            (SwitchType.ThreeStep, true) when function == UserControlFunction.TinnitusUpDown => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusUpDownCornerport),
            (SwitchType.ThreeStep, false) when function == UserControlFunction.TinnitusDownUp => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusDownUp),
            (SwitchType.ThreeStep, true) when function == UserControlFunction.TinnitusDownUp => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusDownUpCornerport),
            (SwitchType.ThreeStep, false) when gesture.IsShortPress() && function == UserControlFunction.TinnitusRightRaiseLeftLower => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusRocker), rightSideStr, leftSideStr),
            (SwitchType.ThreeStep, false) when gesture.IsExtendedPress() && (f1 = function) == UserControlFunction.TinnitusRightRaiseLeftLower => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusRockerExtended), rightSideStr, leftSideStr),
            (SwitchType.ThreeStep, false) when gesture.IsShortPress() && (f2 = function) == UserControlFunction.TinnitusLeftRaiseRightLower => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusRocker), leftSideStr, rightSideStr),
            (SwitchType.ThreeStep, false) when gesture.IsExtendedPress() && (f3 = function) == UserControlFunction.TinnitusLeftRaiseRightLower => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusRockerExtended), leftSideStr, rightSideStr),
            (SwitchType.ThreeStep, false) when gesture.IsShortPress() && (f4 = function).IsTinnitusLevelControl() && f4.IsSprinkler() => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusSprinkler3Step),
            (SwitchType.ThreeStep, true) when gesture.IsShortPress() && (f5 = function).IsTinnitusLevelControl() && f5.IsSprinkler() => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusSprinkler3StepCornerport),
            (SwitchType.ThreeStep, false) when gesture.IsExtendedPress() && (f6 = function).IsTinnitusLevelControl() && f6.IsSprinkler() => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusSprinkler2Step),
            (SwitchType.ThreeStep, true) when gesture.IsExtendedPress() && (f7 = function).IsTinnitusLevelControl() && f7.IsSprinkler() => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusSprinkler2StepCornerport),
            (SwitchType.TwoStep, _) when gesture.IsShortPress() => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusButton2Step),
            (SwitchType.TwoStep, _) when gesture.IsExtendedPress() => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusButton2StepLongPress),
            _ when gesture == UserControlGesture.GestureRotate => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Desc_TinnitusRotarySwitch),
            _ => throw new NotImplementedException($"User Controls: Tinnitus (Binarual) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={circuitConfiguration.SwitchType}, {nameof(IsWired)}={IsWired})"),
        };
        return retval;
    }

    /// <inheritdoc />
    protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
    {               
        // A single side name is used here, because a one-side setting describes only the side
        // carried by the descriptor.
        string sideStr = GetLowercaseSideString(userControlAttributes.Side);

        // The configuration may come from the contralateral side for CROS, so the switch type can
        // differ from that of the descriptor's own device.
        CircuitConfiguration circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

        var gesture = userControlAttributes.Gesture;
        var function = userControlAttributes.Function;

        UserControlFunction f0, f1;
        // Unlike the binaural mapping, wiring is not considered here, and every arm formats its
        // text with the same single side name. An unmapped gesture, function and switch
        // combination throws NotImplementedException with the values in the message.
        string retval = circuitConfiguration.SwitchType switch
        {
            SwitchType.ThreeStep when function == UserControlFunction.TinnitusUpDown => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Label_StandardUpDown), sideStr),
            SwitchType.ThreeStep when function == UserControlFunction.TinnitusDownUp => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Label_StandardDownUp), sideStr),
            SwitchType.ThreeStep when gesture.IsShortPress() && (f0 = function).IsTinnitusLevelControl() && f0.IsSprinkler() => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Label_SprinklerShortPress), sideStr),
            SwitchType.ThreeStep when gesture.IsExtendedPress() && (f1 = function).IsTinnitusLevelControl() && f1.IsSprinkler() => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Label_SprinklerExtendedPress), sideStr),
            SwitchType.TwoStep when gesture.IsShortPress() => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Label_2step), sideStr),
            SwitchType.TwoStep when gesture.IsExtendedPress() => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Label_2stepExtended), sideStr),
            _ when gesture == UserControlGesture.GestureRotate => string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_TN_Label_Rotate), sideStr),
            _ => throw new NotImplementedException($"User Controls: Tinnitus (Monaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(UserControlFunction)}={userControlAttributes.Function}, {nameof(SwitchType)}={circuitConfiguration.SwitchType})")
        };

        return retval;
    }

    /// <summary>
    /// Indicates if any tinnitus is set in the IFittingInstrument.
    /// </summary>
    /// <param name="fi">The <see cref="IFittingInstrument"/> to check.</param>
    /// <returns>True if tinnitus is enabled in the ear piece..</returns>
    private bool IsTinnitusEnabled(IFittingInstrument fi)
    {
        // True when the stimulus is enabled in at least one preset of this instrument, so a single
        // preset is enough for the side to count as enabled.
        return fi.TinnitusManager.IsStimulusEnabledInAnyPreset();
    }
}
