/*
 * Builds the device guide subsection that explains how to adjust balance with the user controls,
 * and IsSupported allows it only when IsCrosFitting holds. BuildSubSection keeps the gestures on
 * each side whose selected function passes IsBalanceControl, has the base class turn them into
 * descriptors, and passes them to BuildSubSectionStrings. That method lets the base helper call
 * either the binaurally-equal builder or the one-side builder. The binaurally-equal builder picks
 * a translated text from the gesture and the switch type of the descriptor side's circuit
 * configuration. The one-side builder also looks at the exact balance function. Cases that match
 * nothing produce an empty string, and empty text produces no subsection.
 */
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections
{
    /// <summary>
    /// Sub Section Factory for the Balance control button
    /// </summary>
    public class BalanceUserControlSubSectionFactory : UserControlSubSectionFactory
    {
        /// <summary>
        /// Passes every argument straight to the base factory; this class declares no fields and
        /// reads _textToBold from the base.
        /// </summary>
        public BalanceUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
            :
            base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
        {
        }

        public override bool IsSupported
        {
            get
            {                
                // The checks run in order: IsCrosFitting, then a BalanceControl function offered
                // by the selection manager, then a balance-control gesture on either side. A null
                // manager compares unequal to true, so it returns false, as does every other
                // failed step.
                if (IsCrosFitting)
                {
                    if (SelectionManager?.Functions.Any(x => x.FunctionType == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunctionType.BalanceControl) == true)
                    {
                        // Left is checked first; if it has no balance gesture, the answer is
                        // whatever the right side reports, so one side with such a gesture is
                        // enough.
                        if (!GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Left).Any(x => x.SelectedFunction.IsBalanceControl()))
                        {
                            return GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Right).Any(x => x.SelectedFunction.IsBalanceControl());
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                return false;
            }
        }

        public override DeviceGuideSubSectionViewModel BuildSubSection()
        {
            // Header is fixed; Text and TextToBold are set later only when text was produced.
            DeviceGuideSubSectionViewModel subSection = new DeviceGuideSubSectionViewModel()
            {
                Section = LevelSectionType.Balance,
                Header = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Button_BalanceControl),
            };

            // Filters with the same IsBalanceControl test that IsSupported uses, so the gestures
            // described are the ones that made the subsection visible. Where is deferred until the
            // base class enumerates it.
            IEnumerable<IGestureViewModel> leftGestures = GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Left).Where(x => x.SelectedFunction.IsBalanceControl());
            IEnumerable<IGestureViewModel> rightGestures = GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Right).Where(x => x.SelectedFunction.IsBalanceControl());
            IList<UserControlAttributes> leftAndRightDescriptors = BuildListOfGestureDescriptors(leftGestures, rightGestures);

            return BuildSubSectionStrings(subSection, leftAndRightDescriptors);
        }

        /// <summary>
        /// Build Section Content Strings
        /// </summary>
        /// <param name="section"></param>
        /// <param name="descriptors"></param>
        /// <returns></returns>
        protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            StringBuilder sbText = new StringBuilder();
            // The base helper decides which of the two builders below to call; each builder
            // returns an empty string when nothing fits.
            sbText.Append(BuildTextFromUserControlAttributes(
                userControlAttributes: descriptors,
                createSubSectionStringForOneSide: CreateSubSectionStringsForOneSide,
                createSubSectionStringsForBinaurallyEqualSettings: CreateSubSectionStringsForBinaurallyEqualSettings));

            // Make sure we have something. May not... or may not determine is not supported due to components not supporting a fucntion being active...
            if (sbText.Length == 0)
            {
                // No text means no gesture, switch and function combination matched, so callers
                // receive null instead of an empty section and must handle it.
                return null;
            }
            else
            {
                section.Text = sbText.ToString();
                section.TextToBold = _textToBold;
                return section;
            }
        }

        protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            string stringStringToBuild = string.Empty;
            // Although the settings are equal on both sides, the switch type is read only for the
            // descriptor's Side, not checked across both sides.
            PRINOZO.TeldeLia.Definition.ProductStructures.CircuitConfiguration nonCrosCircuitConfigurationForSide = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);
            string gStr = userControlAttributes.Gesture;

            // A plain short or extended press with a Compressor switch takes the volume-switch
            // texts here, before the switch statement.
            if (gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPress &&
                nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor)
            {
                stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_ShortPressAndVolumeSwitch);
            }
            else if (gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress &&
                nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor)
            {
                stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_ExtendedPressAndVolumeSwitch);
            }
            else
            {
                // Reached for transmitter presses, for plain presses without a Compressor switch,
                // and for rotate. Example: GestureExtendedPressTransmitter with a TwoState switch
                // gives the extended-press push-switch text, while the same gesture with a
                // Compressor switch gives empty. GestureRotate gives the combined-button text
                // whatever the switch type.
                switch (gStr)
                {
                    case var _ when gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPress
                        || gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPressTransmitter:
                        if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState)
                        {
                            stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_ShortPressAndPushSwitch);
                        }

                        break;
                    case var _ when gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress
                        || gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPressTransmitter:
                        if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState)
                        {
                            stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_ExtendedPressAndPushSwitch);
                        }

                        break;                    
                
                    case var _ when gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureRotate:
                        stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_CombinedButton);
                        break;
                }
            }

            return stringStringToBuild;
        }

        protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            // sideString is used only by the formatted templates. The BalanceBinaural branch below
            // returns its text unformatted.
            string sideString = GetLowercaseSideString(userControlAttributes.Side);
            string stringStringToBuild = string.Empty;
            PRINOZO.TeldeLia.Definition.ProductStructures.CircuitConfiguration nonCrosCircuitConfigurationForSide = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            // Gestures are grouped by IsShortPress and IsExtendedPress, and then the side's switch
            // type chooses the text. For a Compressor switch the exact function also matters.
            // Example: a left short press set to BalanceSprinkler with a Compressor switch gives
            // the sprinkler short-press template formatted with the left name. The same press set
            // to BalanceBinaural gives the unformatted binaural text. With a TwoState switch the
            // function is not consulted.
            if (userControlAttributes.Gesture.IsShortPress())
            {
                if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor)
                {
                    if (userControlAttributes.Function == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunction.BalanceSprinkler)
                    {
                        stringStringToBuild = String.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalanceInSprinkler_ShortPressAndPushSwitch_OneSide), sideString);
                    }
                    else if (userControlAttributes.Function == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunction.BalanceBinaural)
                    {
                        stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_ShortPressAndVolumeSwitch);
                    }
                }
                else if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState)
                {
                    stringStringToBuild = String.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_ShortPressAndVolumeSwitch_OneSide), sideString);
                }
            }
            else if (userControlAttributes.Gesture.IsExtendedPress())
            {
                // An extended press with a Compressor switch yields text only for
                // BalanceSprinkler. Any other function, or a switch type that is neither
                // Compressor nor TwoState, leaves the result empty.
                if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor)
                {
                    if (userControlAttributes.Function == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunction.BalanceSprinkler)
                    {
                        stringStringToBuild = String.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalanceInSprinkler_ExtendedPressAndPushSwitch_OneSide), sideString);
                    }
                }
                else if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState)
                {
                    stringStringToBuild = String.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalance_ExtendedPressAndVolumeSwitch_OneSide), sideString);
                }
            }
            else if (userControlAttributes.Gesture == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureRotate)
            {
                // Rotate uses the sprinkler combined-button template for the side, regardless of
                // the function or the switch type.
                stringStringToBuild = String.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AdjustBalanceInSprinkler_CombinedButton_OneSide), sideString);
            }

            // An empty string adds no text for this descriptor; any other gesture falls through
            // every branch to here unchanged.
            return stringStringToBuild;
        }
    }
}
