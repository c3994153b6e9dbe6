/*
 * Builds the device guide sub-section that explains which extended press powers the hearing aids
 * off, and reports whether it applies. IsSupported checks that the selection manager offers the
 * power-off function and that some gesture on the sides from GetSingleDormerex2SideIterator has it
 * selected. BuildSubSection keeps each side's gestures whose selected function equals
 * UserControlFunction.PowerOff and passes them through the inherited descriptor builder to
 * BuildSubSectionStrings. Both the one-side and the binaurally-equal paths end in
 * CreatePowerOffControlStrings. It joins a side phrase and an action phrase chosen by gesture and
 * switch type.
 */
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections
{
    /// <summary>
    /// Provides a means of creating a sub-section which extends the user controls section with the details of the power off control function.
    /// </summary>
    public class PowerOffUserControlSubSectionFactory : UserControlSubSectionFactory
    {
        public PowerOffUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
            : base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
        {
        }

        /// <inheritdoc />
        public override bool IsSupported
        {
            get
            {
                var selectionManager = SelectionManager;
                // A null selection manager yields null from the ?. chain, which is not == true, so
                // the property returns false.
                if (selectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.PowerOff) == true)
                {
                    // The function must also be selected on at least one gesture for the
                    // sub-section to have content.
                    return FittingSide.Binaural.GetSingleDormerex2SideIterator().SelectMany(GetGestures).Any(x => x.SelectedFunction.IsPowerOff());
                }

                return false;
            }
        }

        /// <inheritdoc />
        public override DeviceGuideSubSectionViewModel BuildSubSection()
        {
            var subSection = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.PowerOff,
                Header = DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_PowerOffControlVariable)
            };

            // Gestures are kept by direct equality with UserControlFunction.PowerOff, separately
            // for left and right.
            var leftControls = GetGestures(Side.Left).Where(x => x.SelectedFunction == UserControlFunction.PowerOff);
            var rightControls = GetGestures(Side.Right).Where(x => x.SelectedFunction == UserControlFunction.PowerOff);

            var userControlAttributes = BuildListOfGestureDescriptors(leftControls, rightControls);
            return BuildSubSectionStrings(subSection, userControlAttributes);
        }

        /// <inheritdoc />
        protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var builder = new StringBuilder();
            // CreatePowerOffControlStrings is passed directly as the one-side callback;
            // CreateSubSectionStringsForOneSide delegates to it, so either route gives the same
            // text.
            builder.Append(BuildTextFromUserControlAttributes(descriptors, CreatePowerOffControlStrings, CreateSubSectionStringsForBinaurallyEqualSettings));

            // With no text from any descriptor, null is returned instead of a section with an
            // empty body.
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
            // Equal settings on both sides read the same as one-side settings; the side wording
            // comes from the descriptor's Side.
            return CreatePowerOffControlStrings(userControlAttributes);
        }
        

        /// <inheritdoc />
        protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            return CreatePowerOffControlStrings(userControlAttributes);
        }

        /// <summary>
        /// Picks a side phrase and an action phrase from the gesture and from whether any side has
        /// a remote-connect or a simple switch, then joins them with a space.
        /// </summary>
        private string CreatePowerOffControlStrings(UserControlAttributes controlAttributes)
        {
            var sideAsStringForTreatment = string.Empty;
            var typeOfHearingAidAction = string.Empty;
            // Remote-connect wording applies to an extended press on the aid or the transmitter
            // when any side has a remote-connect switch.
            var isRemoteConnectTransmitter = (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress || controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
                                             && AnySideHasPhysicalUserControlSwitch(SwitchType.RemoteConnect);
            // The second branch covers only GestureExtendedPress with a simple switch on any side;
            // a transmitter press never reaches it.
            var isBinauraHearingAid = controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && AnySideHasPhysicalUserControlSwitch(SwitchType.Simple);

            // Checked first, so an extended press with both switch types present uses the
            // remote-connect side phrase and the double-press action.
            if (isRemoteConnectTransmitter)
            {
                // Right and Left get side-specific phrases; any other Side value, such as
                // Binaural, falls to the generic extended-touch phrase.
                sideAsStringForTreatment = controlAttributes.Side switch
                {
                    FittingSide.Right => DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_RemoteConnectVariable_AriaRight_TheRightExtendedPress),
                    FittingSide.Left => DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_RemoteConnectVariable_AriaLeft_TheLeftExtendedPress),
                    _ => DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_RemoteConnectVariable_TheExtendedTouch)
                };
                typeOfHearingAidAction = DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_PowerOffControl_DoublePressPowersOffVariable);
            }
            else if (isBinauraHearingAid)
            {
                // Same side mapping as above, taken from the simple-switch set of translation
                // keys.
                sideAsStringForTreatment = controlAttributes.Side switch
                {
                    FittingSide.Right => DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_RemoteConnectBinauraVariable_AriaRight_TheRightExtendedPress),
                    FittingSide.Left => DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_RemoteConnectBinauraVariable_AriaLeft_TheLeftExtendedPress),
                    _ => DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_RemoteConnectBinauraVariable_TheExtendedTouch)
                };
                typeOfHearingAidAction = DeviceGuideTranslator.GetString(ProFitStringKeys.UserControls_PowerOffControl_DoubleTapPowersOffVariable);
            }
            
            // When neither branch matched, both parts are empty and the result is a single space,
            // not an empty string.
            return $"{sideAsStringForTreatment} {typeOfHearingAidAction}";
        }

    }
}
