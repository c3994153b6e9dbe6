/*
 * Builds the device guide's text paragraph about starting and stopping accessory streaming with
 * the hearing aid buttons. IsSupported decides whether the paragraph applies at all.
 * BuildSubSection then gathers, per side, the gestures mapped to AccessoryStreamStartStop and
 * turns them into descriptors. It hands the descriptors to the base class's
 * BuildTextFromUserControlAttributes, passing the two string builders below as callbacks: one for
 * a single ear, one for settings that are equal on both ears. Each callback picks a translated
 * text key from the gesture, the side's switch type, broadcast support and custom style.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Framework.Components;
using ProFitStringEnums;
using static ProFit.Application.FittingViews.Reports.DeviceGuide.Translation.DeviceGuideTranslator;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections
{
    /// <summary>
    /// Subsection factory for the accessory stream function; the parent view model creates one next
    /// to the other function factories and calls IsSupported before BuildSubSection.
    /// </summary>
    public class AccessoryStreamUserControlSubSectionFactory : UserControlSubSectionFactory
    {
        public AccessoryStreamUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
            : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote) { }

        /// <summary>
        /// True only when a selection manager exists, its functions include the AccessoryStreaming
        /// type, and at least one gesture on either side of the binaural iterator has a stream
        /// start/stop function selected.
        /// </summary>
        public override bool IsSupported => (SelectionManager != null
                                && SelectionManager.Functions.Any(x => x.FunctionType == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunctionType.AccessoryStreaming) == true
                                && FittingSide.Binaural.GetSingleDormerex2SideIterator()
                                                              .SelectMany(side => GetGestures(side))
                                                              .Any(gesture => gesture.SelectedFunction.IsAccessoryStreamStartStop()));

        public override DeviceGuideSubSectionViewModel BuildSubSection()
        {
            // Section type and header are fixed; Text and TextToBold are filled later by
            // BuildSubSectionStrings.
            var section = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.AccessoryStream,
                Header = GetString(ProFitStringKeys.DG_StreamTitle_Txt)
            };

            // Only gestures whose selected function equals AccessoryStreamStartStop are described;
            // all other gestures on each side are ignored here.
            var leftSide = GetGestures(Side.Left).Where(x => x.SelectedFunction == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunction.AccessoryStreamStartStop);
            var rightSide = GetGestures(Side.Right).Where(x => x.SelectedFunction == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunction.AccessoryStreamStartStop);
            // The left and right gesture sets are combined into descriptors that the base class
            // later sorts into one-sided or binaurally equal text.
            var descriptors = BuildListOfGestureDescriptors(leftSide, rightSide);

            return BuildSubSectionStrings(section, descriptors);
        }

        protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, System.Collections.Generic.IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();

            // The base method picks one of the two callbacks for each descriptor and returns the
            // joined text.
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateSubSectionStringsForOneSide, CreateSubSectionStringsForBinaurallyEqualSettings));

            // An empty result means no gesture/switch combination produced text, so null is
            // returned and the parent view model leaves this subsection out.
            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;

            return section;
        }

        /// <summary>
        /// Text for a gesture that is set the same on both ears, so no side name is inserted.
        /// Gestures outside the three branches below return an empty string.
        /// </summary>
        protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            string subSectionText = string.Empty;
            // The switch type of this side's non-CROS transmitter circuit decides between
            // two-switch and rocker wording.
            var switchConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            ProFitStringKeys stringEnum;

            var gesture = (string)userControlAttributes.Gesture;

            // The two-switch branch matches only the plain extended press, whereas the rocker
            // branch below also accepts the transmitter variant.
            if (gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress
                && switchConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoSwitchMvcSwitch)
            {
                // DG_ keys are used when broadcast is supported and SCL_ keys otherwise; the same
                // rule applies in every branch of both callbacks.
                subSectionText = SupportsBroadcastFunctionality ? string.Format(CultureInfo.InvariantCulture, GetString(ProFitStringKeys.DG_StreamExtendedPressTwoSwitch_Txt))
                                                                    : string.Format(CultureInfo.InvariantCulture, GetString(ProFitStringKeys.SCL_ExtendedPressTwoSwitch_Txt));
            }
            else if ((gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress
                      || gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPressTransmitter)
                     && switchConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.RockerMvcSwitch)
            {
                subSectionText = SupportsBroadcastFunctionality ? GetString(ProFitStringKeys.DG_StreamExtendedPressRocker_Txt)
                                                                    : GetString(ProFitStringKeys.SCL_ExtendedPressRocker_Txt);
            }
            else if (gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureTap
                     || gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureTapTransmitter)
            {
                // Tap text ignores the switch type and depends only on broadcast support and
                // custom style, giving four possible keys.
                if (SupportsBroadcastFunctionality)
                {
                    stringEnum = IsCustomStyle ? ProFitStringKeys.DG_StreamTapCustom_Txt
                                                  : ProFitStringKeys.DG_StreamTap_Txt;
                }
                else
                {
                    stringEnum = IsCustomStyle ? ProFitStringKeys.SCL_Tap_Txt_Custom
                                                  : ProFitStringKeys.SCL_Tap_Txt;
                }
                subSectionText = GetString(stringEnum);
            }

            return subSectionText;
        }

        /// <summary>
        /// Text for a gesture set on one ear only; the lowercase side name is inserted into each
        /// chosen text as format argument {0}.
        /// </summary>
        protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var sideText = GetLowercaseSideString(userControlAttributes.Side);
            string subSectionText = string.Empty;
            // As in the equal-settings case, the side's switch type selects between the two-switch
            // and rocker texts.
            var switchConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            ProFitStringKeys stringEnum;

            var gesture = (string)userControlAttributes.Gesture;

            if (gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress
                && switchConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoSwitchMvcSwitch)
            {
                // Example: extended press on a two-switch side with broadcast support uses
                // DG_StreamExtendedPressTwoSwitchOneEar_Txt, with sideText placed at {0}.
                subSectionText = SupportsBroadcastFunctionality ? string.Format(CultureInfo.InvariantCulture, GetString(ProFitStringKeys.DG_StreamExtendedPressTwoSwitchOneEar_Txt), sideText)
                                                                 : string.Format(CultureInfo.InvariantCulture, GetString(ProFitStringKeys.SCL_ExtendedPressTwoSwitchOneEar_Txt), sideText);
            }
            else if ((gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress
                      || gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPressTransmitter)
                     && switchConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.RockerMvcSwitch)
            {
                subSectionText = SupportsBroadcastFunctionality ? string.Format(CultureInfo.InvariantCulture, GetString(ProFitStringKeys.DG_StreamExtendedPressRockerOneEar_Txt), sideText)
                                                                : string.Format(CultureInfo.InvariantCulture, GetString(ProFitStringKeys.SCL_ExtendedPressRockerOneEar_Txt), sideText);
            }
            else if (gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureTap
                     || gesture == (string)PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureTapTransmitter)
            {
                // Example: tap with broadcast support and no custom style selects
                // DG_StreamTapOneEar_Txt; with custom style it selects
                // DG_StreamTapOneEarCustom_Txt.
                if (SupportsBroadcastFunctionality)
                {
                    stringEnum = IsCustomStyle ? ProFitStringKeys.DG_StreamTapOneEarCustom_Txt
                                                  : ProFitStringKeys.DG_StreamTapOneEar_Txt;
                }
                else
                {
                    stringEnum = IsCustomStyle ? ProFitStringKeys.SCL_TapOneEarCustom_Txt
                                                  : ProFitStringKeys.SCL_TapOneEar_Txt;
                }
                subSectionText = GetString(stringEnum);
                // The text is formatted only when it is non-empty, since string.Format throws on a
                // null format and an empty string has nothing to fill.
                if (!string.IsNullOrEmpty(subSectionText))
                {
                    subSectionText = string.Format(CultureInfo.InvariantCulture, subSectionText, sideText);
                }
            }

            // An empty string is returned for gestures or switch types that none of the branches
            // cover.
            return subSectionText;
        }
    }
}
