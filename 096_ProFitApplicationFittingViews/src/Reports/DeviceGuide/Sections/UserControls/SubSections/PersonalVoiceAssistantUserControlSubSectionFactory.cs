/*
 * Builds the device guide sub-section describing which tap gesture starts the personal voice
 * assistant, and tells whether it applies. IsSupported needs the selection manager to offer the
 * function and some gesture on the sides from GetSingleDormerex2SideIterator to have it selected.
 * BuildSubSection filters each side's gestures to that function. It sends them through the
 * inherited descriptor builder into BuildSubSectionStrings, which calls back into the two
 * formatters and returns null when no text results. Both formatters produce identical text, with
 * the wording chosen by IsCustomStyle.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFitStringEnums;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections
{
    /// <summary>
    /// Provides a means of creating a sub-section which extends the user controls section with the details of the personal voice assistant control function.
    /// </summary>
    /// <seealso cref="UserControlSubSectionFactory" />
    public class PersonalVoiceAssistantUserControlSubSectionFactory : UserControlSubSectionFactory
    {
        public PersonalVoiceAssistantUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
            : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
        {
        }

        /// <inheritdoc />
        public override bool IsSupported
        {
            get
            {
                var selectionManager = SelectionManager;
                // A null selection manager makes the ?. chain null, which is not == true, so the
                // result is false.
                if (selectionManager?.Functions.Any(function => function.FunctionType == UserControlFunctionType.PersonalVoiceAssistant) == true)
                {
                    // Besides being offered, the function must be selected on at least one
                    // gesture, or the sub-section would be empty.
                    return FittingSide.Binaural.GetSingleDormerex2SideIterator().SelectMany(GetGestures).Any(gesture => gesture.SelectedFunction.IsPersonalVoiceAssistant());
                }

                return false;
            }
        }

        /// <inheritdoc />
        public override DeviceGuideSubSectionViewModel BuildSubSection()
        {
            IEnumerable<IGestureViewModel> getPersonalVoiceAssistantControls(Side side) => GetGestures(side).Where(gesture => gesture.SelectedFunction.IsPersonalVoiceAssistant());

            var subSection = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.PersonalVoiceAssistant,
                Header = DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_PersonalVoiceAssistantFullVariable)
            };

            // Each side is filtered separately and given to the inherited descriptor builder as
            // the left and right lists.
            var userControlAttributes = BuildListOfGestureDescriptors(getPersonalVoiceAssistantControls(Side.Left), getPersonalVoiceAssistantControls(Side.Right));
            return BuildSubSectionStrings(subSection, userControlAttributes);
        }
        
        /// <inheritdoc />
        protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var builder = new StringBuilder();
            builder.Append(BuildTextFromUserControlAttributes(descriptors, CreateSubSectionStringsForOneSide, CreateSubSectionStringsForBinaurallyEqualSettings));

            // No text from any descriptor gives null rather than a section with an empty body.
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
            // The binaural text still inserts the descriptor's side string, so this method and the
            // one-side formatter behave identically.
            var lowercaseSideString = GetLowercaseSideString(userControlAttributes.Side);
            var returnValue = string.Empty;

            // Only a tap, on the aid or on the transmitter, produces text; every other gesture
            // returns the empty string.
            if (userControlAttributes.Gesture == UserControlGesture.GestureTap || userControlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                // IsCustomStyle selects the custom or the standard template, the same way in both
                // formatters.
                returnValue = DeviceGuideTranslator.GetString(IsCustomStyle ? ProFitStringKeys.UserControls_PersonalVoiceAssistantCustomVariable : ProFitStringKeys.UserControls_PersonalVoiceAssistantStandardVariable);
                // A null or empty translation is returned without formatting, which keeps
                // string.Format from throwing on a null template.
                if (string.IsNullOrEmpty(returnValue) is false)
                {
                    // {0} receives the lowercase side string.
                    returnValue = string.Format(CultureInfo.InvariantCulture, returnValue, lowercaseSideString);
                }
            }
            return returnValue;
        }

        /// <inheritdoc />
        protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var lowercaseSideString = GetLowercaseSideString(userControlAttributes.Side);
            var returnValue = string.Empty;

            // Same tap-only rule as the binaural formatter.
            if (userControlAttributes.Gesture == UserControlGesture.GestureTap || userControlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                returnValue = DeviceGuideTranslator.GetString(IsCustomStyle ? ProFitStringKeys.UserControls_PersonalVoiceAssistantCustomVariable : ProFitStringKeys.UserControls_PersonalVoiceAssistantStandardVariable);
                if (string.IsNullOrEmpty(returnValue) is false)
                {
                    returnValue = string.Format(CultureInfo.InvariantCulture, returnValue, lowercaseSideString);
                }
            }

            return returnValue;
        }
    }
}
