/*
 * Builds the device-guide sub-section that tells the user which hearing-aid controls start the
 * tuning assistant (edge mode), or hides that section. IsSupported decides whether the section
 * applies at all. BuildSubSection gathers the left and right gestures whose selected function is
 * the adaptive tuning assistant and passes them to BuildSubSectionStrings. That method gives the
 * base BuildTextFromUserControlAttributes the two per-gesture callbacks defined here, one for a
 * single side and one for settings that are equal on both sides, and falls back to T2 text when
 * they yield nothing. Each callback maps a gesture and the switch hardware to a translation key
 * and fills that key with the translated tuning-assistant name.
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
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections;

public class EdgeModeUserControlSubSectionFactory : UserControlSubSectionFactory
{
    public EdgeModeUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote) : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
    {
    }

    public override bool IsSupported
    {
        get
        {
            // A null SelectionManager counts as having no edge-mode function, so the short-circuit
            // && below skips the gesture scan.
            var functionExists = SelectionManager?.Functions.Any(function => function.FunctionType == UserControlFunctionType.EdgeMode) ?? false;

            // Scans the gestures of each side that the binaural side iterator yields; a single
            // gesture bound to the adaptive tuning assistant is enough to show the section.
            var hasEdgeModeControls = functionExists &&
                                      FittingSide.Binaural
                                      .GetSingleDormerex2SideIterator()
                                      .SelectMany(GetGestures)
                                      .Any(gesture => gesture.SelectedFunction.IsAdaptiveTuningAssistant());

            if (hasEdgeModeControls)
            {
                return true;
            }

            // Without such gestures, the section can still appear for instruments whose
            // user-control feature reports a TouchTone T2 remote; the null-conditional chain drops
            // null instruments, hearing aids and features.
            var fittingInstruments = Instruments.Where(x => x?.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.SupportedT2RemoteType == T2RemoteControlType.TouchTone);

            if (fittingInstruments.Any())
            {
                // This checks every instrument, not only the TouchTone ones found above, and a
                // missing switch position counts as disabled. Example: a left TouchTone switch
                // that is off and a right one that is on give true.
                var isEnabled = Instruments.Any(x => x?.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled?.Position ?? false);
                return isEnabled;
            }

            return false;
        }
    }

    public override DeviceGuideSubSectionViewModel BuildSubSection()
    {
        DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel
        {
            Section = LevelSectionType.TuningAssistant,
            Header = DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistant)
        };

        // A local helper, so that both sides are filtered by the same tuning-assistant predicate;
        // the Where sequences are lazy and are only evaluated when BuildListOfGestureDescriptors
        // enumerates them.
        IEnumerable<IGestureViewModel> getTuningAssistantControls(Side side)
        {
            return GetGestures(side).Where(gesture => gesture.SelectedFunction.IsAdaptiveTuningAssistant());
        }

        IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(
            getTuningAssistantControls(Side.Left), getTuningAssistantControls(Side.Right));

        return BuildSubSectionStrings(section, descriptors);
    }

    protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
    {
        var sb = new StringBuilder();

        // The base method receives both callbacks defined below and chooses which one produces the
        // wording for each descriptor.
        sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateSubSectionStringsForOneSide, CreateSubSectionStringsForBinaurallyEqualSettings));

        if (sb.Length == 0)
        {
            // The generic T2 wording for edge mode is tried only when no gesture produced any
            // text.
            sb.Append(BuildT2Text(UserControlFunctionType.EdgeMode));
        }
        // if still nothing happened, need to return null so that this section will be hidden.
        if (sb.Length == 0)
        {
            return null;
        }

        section.Text = sb.ToString();
        // Copies the inherited _textToBold field onto the section as it stands once the text has
        // been built.
        section.TextToBold = _textToBold;
        return section;
    }

    protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
    {
        string buildStr = String.Empty;

        ProFitStringKeys? translatableStringFormat = null;

        // The cases are tried from top to bottom. The DualSwitch short-press and extended-press
        // cases must stay above the generic press cases; otherwise plain presses on dual-switch
        // devices would reach the trigger-switch check instead. A gesture that matches no case, or
        // a press case whose trigger-switch check fails, leaves the key null, and the method
        // returns an empty string.
        switch ((string)userControlAttributes.Gesture)
        {
            // Tap and transmitter tap share one key, which differs only by IsCustomStyle.
            case var gestureName when gestureName == (string)UserControlGesture.GestureTap
                                   || gestureName == (string)UserControlGesture.GestureTapTransmitter:
                translatableStringFormat = IsCustomStyle
                    ? ProFitStringKeys.TuningAssistantGestureTap
                    : ProFitStringKeys.TuningAssistantTuningAdjustmentGestureTap;
                break;

            // Applies only to a plain short press when AnySideHasPhysicalUserControlSwitch reports
            // a dual switch. The HDI key is chosen when Instruments.Both holds for the
            // PhysicalIO2ButtonCrossDefault connectivity flag.
            case var gestureName when gestureName == (string)UserControlGesture.GestureShortPress
                                   && AnySideHasPhysicalUserControlSwitch(SwitchType.DualSwitch):
                translatableStringFormat = Instruments.Both((fi, side) => fi.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.PhysicalIO2ButtonCrossDefault))
                        ? ProFitStringKeys.TuningAssistantCrosShortPress2ButtonHDI
                        : ProFitStringKeys.TuningAssistantCrosShortPress2Button;
                break;

            // Reached by transmitter short presses and by plain short presses without a dual
            // switch; when there is no trigger switch, the key stays null.
            case var gestureName when gestureName == (string)UserControlGesture.GestureShortPress
                                   || gestureName == (string)UserControlGesture.GestureShortPressTransmitter:
                translatableStringFormat = AnySideHasPhysicalUserControlSwitch(SwitchType.TriggerSwitch) ?
                    ProFitStringKeys.TuningAssistantTranscieverShortPress :
                    translatableStringFormat;
                break;

            case var gestureName when gestureName == (string)UserControlGesture.GestureExtendedPress
                                   && AnySideHasPhysicalUserControlSwitch(SwitchType.DualSwitch):
                translatableStringFormat = Instruments.Both((fi, side) => fi.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.PhysicalIO2ButtonCrossDefault))
                        ? ProFitStringKeys.TuningAssistantCrosLongPress2ButtonHDI
                        : ProFitStringKeys.TuningAssistantCrosLongPress2Button;
                break;

            // Mirrors the short-press pair above for extended presses and follows the same
            // ordering rule.
            case var gestureName when gestureName == (string)UserControlGesture.GestureExtendedPress
                                   || gestureName == (string)UserControlGesture.GestureExtendedPressTransmitter:
                translatableStringFormat = AnySideHasPhysicalUserControlSwitch(SwitchType.TriggerSwitch)
                    ? ProFitStringKeys.TuningAssistantTranscieverLongPress
                    : translatableStringFormat;
                break;
        }

        // Each selected key is a format string whose {0} receives the translated tuning-assistant
        // name; an empty translation is returned as it is.
        if (translatableStringFormat.HasValue)
        {
            buildStr = DeviceGuideTranslator.GetString(translatableStringFormat.Value);
            if (!String.IsNullOrEmpty(buildStr))
            {
                buildStr = String.Format(
                    CultureInfo.InvariantCulture,
                    buildStr,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistant));
            }
        }
        return buildStr;
    }

    protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
    {
        // The lowercase side text fills the side placeholder of every pattern below.
        var crosSide = GetLowercaseSideString(userControlAttributes.Side);
        var buildStr = String.Empty;
        // The switch hardware of this side alone decides which press wording applies, whereas the
        // binaural method asks whether any side has the switch.
        var switchConfig = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

        switch ((string)userControlAttributes.Gesture)
        {

            // In the tap key the name is {0} and the side is {1}; the press patterns below take
            // the side as {0} and the name as {1}, so swapping the arguments would misplace them.
            case var gestureName when gestureName == (string)UserControlGesture.GestureTap
                                   || gestureName == (string)UserControlGesture.GestureTapTransmitter:

                buildStr = DeviceGuideTranslator.GetString(IsCustomStyle
                ? ProFitStringKeys.TuningAssistantGestureTapCrosUC
                : ProFitStringKeys.TuningAssistantTuningAdjustmentGestureTapCrosUC);

                if (!String.IsNullOrEmpty(buildStr))
                {
                    buildStr = String.Format(CultureInfo.InvariantCulture, buildStr,
                            DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistant),
                            crosSide);
                }
                break;

            // Only plain short and extended presses qualify for the dual-switch patterns;
            // transmitter presses fall through to the trigger-switch cases.
            case var gestureName when gestureName == (string)UserControlGesture.GestureShortPress
                                   && switchConfig.SwitchType == SwitchType.DualSwitch:
                buildStr = String.Format(CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistantCrosShortPress2ButtonPattern),
                    crosSide, DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistant));
                break;

            case var gestureName when gestureName == (string)UserControlGesture.GestureExtendedPress
                                   && switchConfig.SwitchType == SwitchType.DualSwitch:
                buildStr = String.Format(CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistantCrosLongPress2ButtonPattern),
                    crosSide, DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistant));
                break;

            case var gestureName when (gestureName == (string)UserControlGesture.GestureShortPress
                                    || gestureName == (string)UserControlGesture.GestureShortPressTransmitter)
                                   && switchConfig.SwitchType == SwitchType.TriggerSwitch:
                buildStr = String.Format(CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistantGestureShortPressTransceiverPattern),
                    crosSide, DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistant));
                break;

            case var gestureName when (gestureName == (string)UserControlGesture.GestureExtendedPress
                                    || gestureName == (string)UserControlGesture.GestureExtendedPressTransmitter)
                                   && switchConfig.SwitchType == SwitchType.TriggerSwitch:
                buildStr = String.Format(CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistantCrosLongPressTransceiverPattern),
                    crosSide, DeviceGuideTranslator.GetString(ProFitStringKeys.TuningAssistant));
                break;

        }
        // Returns an empty string for any gesture and switch combination that has no case, for
        // example a short press on a side whose switch is neither dual nor trigger.
        return buildStr;
    }
}
