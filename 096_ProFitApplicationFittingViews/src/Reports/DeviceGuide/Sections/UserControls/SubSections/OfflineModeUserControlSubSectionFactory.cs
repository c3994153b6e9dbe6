/*
 * Builds the device guide sub-section that says which gesture toggles offline mode, and reports
 * whether that sub-section applies at all. IsSupported first checks that the selection manager
 * offers the offline mode function, then that some gesture on the sides from
 * GetSingleDormerex2SideIterator has it selected. BuildSubSection filters each side's gestures to
 * offline mode and passes them to the inherited BuildListOfGestureDescriptors. It hands the result
 * to BuildSubSectionStrings. That method lets the inherited BuildTextFromUserControlAttributes
 * call back into the one-side or binaurally-equal formatter below, and drops the sub-section when
 * no text results.
 */
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections
{
    // Provides a means of creating a sub-section which extends the user controls section with the details of the offline mode control function.
    public class OfflineModeUserControlSubSectionFactory : UserControlSubSectionFactory
    {
        /// <summary>
        /// Passes every argument to the base factory; this subclass keeps no state of its own.
        /// </summary>
        public OfflineModeUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
            : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
        {
        }

        /// <inheritdoc />
        public override bool IsSupported
        {
            get
            {
                var selectionManager = SelectionManager;
                // A null selection manager turns the ?. chain into null, which is not == true, so
                // the property falls through to false.
                if (selectionManager?.Functions.Any(function => function.FunctionType == UserControlFunctionType.OfflineMode) == true)
                {
                    // Offering the function is not enough: at least one gesture must have offline
                    // mode as its selected function, or the sub-section would have nothing to
                    // describe.
                    return FittingSide.Binaural.GetSingleDormerex2SideIterator().SelectMany(GetGestures).Any(gesture => gesture.SelectedFunction.IsOfflineMode());
                }

                return false;
            }
        }

        /// <inheritdoc />
        public override DeviceGuideSubSectionViewModel BuildSubSection()
        {
            IEnumerable<IGestureViewModel> getOfflineModeControls(Side side) => GetGestures(side).Where(gesture => gesture.SelectedFunction.IsOfflineMode());

            // The header uses the same full-name translation that the formatters below insert into
            // their templates.
            var subSection = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.OfflineMode,
                Header = DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_OfflineModeFullVariable)
            };

            // Left and right gestures are filtered separately and given to the inherited
            // descriptor builder as two lists.
            var userControlAttributes = BuildListOfGestureDescriptors(getOfflineModeControls(Side.Left), getOfflineModeControls(Side.Right));
            return BuildSubSectionStrings(subSection, userControlAttributes);
        }
        
        /// <inheritdoc />
        protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var builder = new StringBuilder();
            builder.Append(BuildTextFromUserControlAttributes(descriptors, CreateSubSectionStringsForOneSide, CreateSubSectionStringsForBinaurallyEqualSettings));

            // An empty builder means no descriptor produced text, so null is returned instead of a
            // section with an empty body.
            if (builder.Length == 0)
            {
                return null;
            }

            section.Text = builder.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        /// <inheritdoc />
        protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            // returnValue also receives the translation inside the condition below, so an empty or
            // null translation is returned as it came back, unformatted.
            var returnValue = string.Empty;

            ProFitStringKeys? translationKey = null;

            // Cases are tried in order. For GestureExtendedPress, when some side has a simple
            // switch and some side a remote-connect switch, the double-tap text wins.
            // GestureExtendedPressTransmitter can only match the second case.
            switch (userControlAttributes.Gesture)
            {
                case var gesture when gesture == UserControlGesture.GestureExtendedPress && AnySideHasPhysicalUserControlSwitch(SwitchType.Simple):
                    // Double tap for toggling on and off
                    translationKey = ProFitStringKeys.UserControls_OfflineModeDoubleTapBinauralVariable;
                    break;
                case var gesture when (gesture == UserControlGesture.GestureExtendedPress || gesture == UserControlGesture.GestureExtendedPressTransmitter) && AnySideHasPhysicalUserControlSwitch(SwitchType.RemoteConnect):
                    // Double press for toggling on and off
                    translationKey = ProFitStringKeys.UserControls_OfflineModeDoublePressBinauralVariable;
                    break;
            }

            // With no key (any other gesture or switch type), the empty string is returned.
            if (translationKey is not null && string.IsNullOrEmpty(returnValue = DeviceGuideTranslator.GetString(translationKey.Value)) == false)
            {
                // The binaural template gets the function's full name as {0}; no side string is
                // passed.
                returnValue = string.Format(CultureInfo.InvariantCulture, returnValue, DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_OfflineModeFullVariable));
            }
            return returnValue;
        }

        /// <inheritdoc />
        protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var lowercaseSideString = GetLowercaseSideString(userControlAttributes.Side);
            var returnValue = string.Empty;

            // Unlike the binaural formatter, which asks whether any side has a given switch type,
            // this checks only the switch of the descriptor's own side.
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            switch (userControlAttributes.Gesture)
            {
                // {0} receives the lowercase side string and {1} the function's full name; the
                // remote-connect case below uses the same argument order.
                case var gesture when gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.Simple:
                    // Double tap for toggling on and off
                    returnValue = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_OfflineModeDoubleTapVariable), lowercaseSideString, DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_OfflineModeFullVariable));
                    break;

                case var gesture when (gesture == UserControlGesture.GestureExtendedPress || gesture == UserControlGesture.GestureExtendedPressTransmitter) && circuitConfiguration.SwitchType == SwitchType.RemoteConnect:
                    // Double press for toggling on and off
                    returnValue = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_OfflineModeDoublePressVariable), lowercaseSideString, DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_OfflineModeFullVariable));
                    break;
            }

            // Any other gesture and switch combination yields the empty string.
            return returnValue;
        }
    }
}
