/*
 * Builds the device-guide sub-section that explains how to mute, or hides that section.
 * IsSupported shows it for T2-enabled instruments or for a remote that exposes mute. When there is
 * no such remote, it shows the section only if Mute is selectable and a gesture on either side
 * toggles mute. BuildSubSection collects the left and right gestures explicitly set to Mute and
 * passes them through BuildSubSectionStrings, which uses the two per-gesture callbacks and then T2
 * and accessory text as fallbacks. Both callbacks key on the side's switch type, IsWired and an
 * extended press, and throw for any other combination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingLogicCore;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections;

public class MuteUserControlSubSectionFactory : UserControlSubSectionFactory
{
    public MuteUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote) : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
    {
    }

    public override bool IsSupported
    {
        get
        {
            // Any T2-enabled instrument is enough to show the section, whatever the gestures or
            // remotes.
            var hasT2StringsCapability = Instruments.Enumerate().Any(x => IsT2Enabled(x.VirtualHearingAid));

            if (hasT2StringsCapability)
            {
                return true;
            }

            // if there are no T2 and no ML100 remote paired, hide the section 
            if (RemoteControlSupportsMute() == false)
            {
                // A null SelectionManager counts as having no mute function, so the section is
                // hidden.
                var isMuteSpecified = SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.Mute) ?? false;
                if (isMuteSpecified)
                {
                    // A mute-toggle gesture on either side is enough to show the section.
                    var isMuteSpecifiedOnOwnGesture =
                        GetGestures(Side.Left).Any(x => x.SelectedFunction.IsMuteToggle()) 
                     || GetGestures(Side.Right).Any(x => x.SelectedFunction.IsMuteToggle());
                    return isMuteSpecifiedOnOwnGesture;
                }

                return false;
            }
                        
            // A remote that exposes mute shows the section even when no gesture is set to mute.
            return true;
        }
    }

    public override DeviceGuideSubSectionViewModel BuildSubSection()
    {
        DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel
        {
            Section = LevelSectionType.Mute,
            Header = DeviceGuideTranslator.GetString(ProFitStringKeys.Mute)
        };
        IEnumerable<IGestureViewModel> leftExplicitMuteGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction == UserControlFunction.Mute);
        IEnumerable<IGestureViewModel> rightExplicitMuteGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction == UserControlFunction.Mute);

        IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(leftExplicitMuteGestures, rightExplicitMuteGestures);

        return BuildSubSectionStrings(section, descriptors);
    }

    protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(
        DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
    {
        var sb = new StringBuilder();

        // Free flow the gluing for the sentence.
        sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateSubSectionStringsForOneSide, CreateSubSectionStringsForBinaurallyEqualSettings));

        if (sb.Length == 0)
        {
            // Both fallbacks are appended in order, T2 first, so either or both may contribute
            // when no gesture produced any text.
            sb.Append(BuildT2Text(UserControlFunctionType.Mute));

            sb.Append(BuildAccessoriesText(UserControlFunctionType.Mute));
        }
        // if still nothing happened, need to return null so that this section will be hidden.
        if (sb.Length == 0)
        {
            return null;
        }

        section.Text = sb.ToString();
        section.TextToBold = _textToBold;
        return section;
    }

    protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
    {
        var buildStr = String.Empty;

        // The switch configuration is looked up for the descriptor's own Side, even though the
        // wording covers both sides.
        var switchConfig = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

        UserControlGesture? gesture = userControlAttributes.Gesture;

        // Only extended presses are mapped: DualSwitch splits on IsWired, and TriggerSwitch
        // requires a device that is not wired. Example: a wired TriggerSwitch long press, or any
        // short press, reaches the default case and throws NotImplementedException with the
        // gesture, switch type and IsWired in its message.
        switch (switchConfig.SwitchType)
        {
            case SwitchType.DualSwitch when !IsWired && gesture.IsExtendedPress():
                buildStr = DeviceGuideTranslator.GetString(ProFitStringKeys.MuteGestureLongPressCrosDualFunctionButton);
                break;

            case SwitchType.DualSwitch when IsWired && gesture.IsExtendedPress():
                buildStr = DeviceGuideTranslator.GetString(ProFitStringKeys.MuteGestureLongPressCrosWired);
                break;

            case SwitchType.TriggerSwitch when !IsWired && gesture.IsExtendedPress():
                buildStr = DeviceGuideTranslator.GetString(ProFitStringKeys.MuteGestureLongPressCrosTCU);
                break;
            default:
                throw new NotImplementedException($"User Controls: {nameof(UserControlFunction.Mute)} (Binaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(switchConfig.SwitchType)}={switchConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
        }

        return buildStr;
    }

    protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
    {
        // Each pattern below has a single placeholder, {0}, which is filled with the lowercase
        // side text.
        var crosSide = GetLowercaseSideString(userControlAttributes.Side);
        var switchConfig = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);
        
        UserControlGesture? gesture = userControlAttributes.Gesture;

        // Same three cases as the binaural method, but each returns directly. Keep both switches
        // in step when adding a gesture, or one path will throw where the other does not.
        switch (switchConfig.SwitchType)
        {
            case SwitchType.DualSwitch when !IsWired && gesture.IsExtendedPress():
                return String.Format(
                    CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.MuteGestureLongPressCrosPatternDualFunctionButton),
                    crosSide);
           
            case SwitchType.DualSwitch when IsWired && gesture.IsExtendedPress():
                return String.Format(
                    CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.MuteGestureLongPressCrosWiredPattern),
                    crosSide);
               
            case SwitchType.TriggerSwitch when !IsWired && gesture.IsExtendedPress():
                return String.Format(
                    CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.MuteGestureLongPressCrosTCUPattern),
                    crosSide);
              
            default:
                throw new NotImplementedException($"User Controls: {nameof(UserControlFunction.Mute)} (Binaural) not mapped to a string ({nameof(UserControlGesture)}={userControlAttributes.Gesture}, {nameof(switchConfig.SwitchType)}={switchConfig.SwitchType}, {nameof(IsWired)}={IsWired})");
        }
    }

    /// <summary>
    /// IsSupported treats a false result here as the cue to look at the mute gestures instead.
    /// </summary>
    private bool RemoteControlSupportsMute()
    {
        // ML (except ML_EA) remotes exposes mute feature through device (EA has mute available only through accordion)
        return _accessoriesViewModel.IsRemoteControlPaired && 
               !_supportsLEAudioAccessories;
    }
}
