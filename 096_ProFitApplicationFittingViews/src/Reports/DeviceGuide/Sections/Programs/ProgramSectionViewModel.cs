/*
 * Builds the device guide's program section each time it becomes active. SetActive collects
 * memory-change gestures for each side, decides whether the section is shown, and then rebuilds
 * the instruction text, the optional subsections and the program table. The text comes from
 * passing the monaural and binaural string builders below to the base's
 * BuildTextFromUserControlAttributes. When that yields nothing, T2 and accessory text are used
 * instead, and a note about automatic environments is appended last. The table's columns follow
 * the order of a list of column factories, and the CROS column is placed into that list by index.
 * All three bound properties are replaced on every activation rather than updated in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Programs
{
    /// <summary>
    /// With NonShared creation, every MEF import of this view model receives its own instance, so
    /// section state is not shared between guides.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProgramSectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// Program instruction text plus the base's bold markers; replaced on every SetActive.
        /// </summary>
        private DualStyleTextBlockViewModel _programText;
        /// <summary>
        /// Program table built from the instruments and the column factory list; a new instance is
        /// assigned on every SetActive.
        /// </summary>
        private GenericTableViewModel _genericTableViewModel;
        /// <summary>
        /// Extra subsections under the program text; empty unless some instrument has always-on
        /// adaptive tuning.
        /// </summary>
        private IEnumerable<DeviceGuideSubSectionViewModel> _subSections;
        
        [ImportingConstructor]
        public ProgramSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel, SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel) : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        public DualStyleTextBlockViewModel ProgramText
        {
            get
            {
                return _programText;
            }
            set
            {
                SetProperty(ref _programText, value);
            }
        }

        public GenericTableViewModel GenericTableViewModel
        {
            get
            {
                return _genericTableViewModel;
            }
            set
            {
                SetProperty(ref _genericTableViewModel, value);
            }
        }

        public IEnumerable<DeviceGuideSubSectionViewModel> SubSections
        {
            get
            {
                return _subSections;
            }
            set
            {
                SetProperty(ref _subSections, value);
            }
        }

        /// <summary>
        /// Base activation runs first, then availability, text, subsections and table are
        /// recomputed from the current instruments and accessories.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            // Gather the gestures for change program
            var rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsMemoryChange());
            // Gestures whose selected function is not a memory change are filtered out, so other
            // functions on the same buttons never reach the program text.
            var leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsMemoryChange());

            // Build a list of UserControlAttributes taking into account BTRC/CRM/etc.., program locks, etc...
            var userControlAttributes =  BuildListOfGestureDescriptors(rightGestures, leftGestures);

            // Is there anything at all to report?
            bool hasProgramControl = userControlAttributes.Any()
                || Instruments.Either((fi, side) => IsT2Enabled(fi.VirtualHearingAid))
                || _accessoriesViewModel.IsRemoteControlPaired;

            // The section needs something to report and also a real choice of programs. For
            // example, an instrument showing presets 0, 1 and 2 with only 0 enabled counts 1,
            // which is not above 1, so only a custom preset in rotation could still make the
            // section available.
            IsAvailable = hasProgramControl
                && (SupportedInstruments.Any(fi => fi.VirtualHearingAid.GetVisiblePresetIndicesForInstrument().Count(i => fi.VirtualHearingAid.IsPresetEnabled(i)) > 1) // There are more than 1 programs enabled or
                 || SupportedInstruments.Any(fi => fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.PresetEnabled.IPresetEnabledFeature>()?.IsCustomPresetInRotation?.Position == true)); // Custom is on

            // Built from the same gesture descriptors that fed hasProgramControl.
            ProgramText = BuildProgramSectionStrings(userControlAttributes);
            CreateSubSections();

            // List order is column order: program, environment, indicator, with optional columns
            // added below.
            var factories = new List<ProgramTableColumnFactory>
            {
                new DeviceGuideProgramColumnFactory(),
                new DeviceGuideEnvironmentColumnFactory(),
                new DeviceGuideIndictorColumnFactory()
            };

            // The mobile app column needs both MyZenrovio support and at least one supported
            // instrument that connects by Bluetooth to a mobile device; it is appended at the end.
            if (SupportsMyZenrovio)
            {
                if (SupportedInstruments.Any(fi => fi.VirtualHearingAid.IsBluetoothToMobileDevice()))
                {
                    factories.Add(new DeviceGuideMobileAppColumnFactory());
                }
            }

            // The indicator is at index 2 here whether or not the mobile app column was appended.
            // For example, [Program, Environment, Indicator, MobileApp] becomes [Program,
            // Environment, Cros, Indicator, MobileApp].
            if (Instruments.Either((fi, side) => fi.CrosDeviceType != CrosDeviceType.None))
            {
                // Insert before the indicator column
                factories.Insert(2, new DeviceGuideCrosModeColumnFactory());
            }
            // The table receives the finished factory list, so any change to the columns must
            // happen before this line.
            GenericTableViewModel = new GenericTableViewModel(Instruments, factories);
        }

        private DualStyleTextBlockViewModel BuildProgramSectionStrings(IList<UserControlAttributes> descriptors)
        {
            StringBuilder sb = new StringBuilder();

            // Build from the user controls.  If there are none, build the mobile app section.
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateProgramStringsForOneSide, CreateProgramStringsForBinaurallyEqualSettings));

            // Only when no gesture produced text does the section fall back to T2 and accessory
            // descriptions.
            if (sb.Length == 0)
            {
                sb.Append(BuildT2Text(UserControlFunctionType.Program));
                sb.Append(BuildAccessoriesText(UserControlFunctionType.Program));
            }

            // The flag tells the auto-environment text to start on a new line only when text
            // already precedes it.
            sb.Append(CreateAutoPhoneAutoCoilText( sb.Length > 0));

            return new DualStyleTextBlockViewModel(sb.ToString(), _textToBold);
        }

        /// <summary>
        /// Picks a format string from the side's switch type and the gesture length, then fills its
        /// placeholder with the lowercase side name. For example, a short press on a PB switch uses
        /// the short program-change template.
        /// </summary>
        private string CreateProgramStringsForOneSide(UserControlAttributes controlAttributes)
        {
            var side = GetLowercaseSideString(controlAttributes.Side);
            // The switch type is taken from the circuit configuration that is not a CROS
            // transmitter for this side.
            CircuitConfiguration config = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);
            UserControlGesture gesture = controlAttributes.Gesture;

            // For right or left
            switch (config.SwitchType)
            {
                case SwitchType.PB:
                    if (gesture.IsShortPress())
                    {
                        return string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_AccessoriesDialog_ChnProgramShort), side);
                    }
                    if (gesture.IsExtendedPress())
                    {
                        return string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_AccessoriesDialog_ChnProgramExtended), side);
                    }
                    break;
                case SwitchType.VolumeDown:
                    if (gesture.IsShortPress())
                    {
                        return string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_AccessoriesDialog_ChnProgramVolumeDownShort), side);
                    }
                    if (gesture.IsExtendedPress())
                    {
                        return string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_InstrumentSettingsDialog_ChannelProgramExtendedVolumeDown), side);
                    }
                    break;
            }

            // Reached for any switch type other than PB or VolumeDown, or for a gesture that is
            // neither short nor extended.
            throw new NotImplementedException("User Controls: Program (Monaural) not mapped to a string (" + "UserControlGesture" + "=" + controlAttributes.Gesture.ToString() + ", " + "SwitchType" + "=" + config.SwitchType + ")");
        }

        /// <summary>
        /// Binaural strings take no side placeholder. The switch type is read from the descriptor's
        /// side, and for PB the chosen string also depends on IsWired.
        /// </summary>
        private string CreateProgramStringsForBinaurallyEqualSettings(UserControlAttributes controlAttributes)
        {
            CircuitConfiguration config = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);
            UserControlGesture gesture = controlAttributes.Gesture;

            // For left and rignt
            switch (config.SwitchType)
            {
                case SwitchType.PB:
                    if (IsWired)
                    {
                        if (gesture.IsShortPress())
                        {
                            return DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessLeftPushbuttonOnlyBhv);
                        }
                        if (gesture.IsExtendedPress())
                        {
                            return DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessRightPushbuttonOnlyBhv);
                        }
                    }
                    else
                    {
                        if (gesture.IsShortPress())
                        {
                            return DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessLeftPushbuttonOnly);
                        }
                        if (gesture.IsExtendedPress())
                        {
                            return DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessRightPushbuttonOnly);
                        }
                    }
                    break;
                case SwitchType.VolumeDown:
                    // VolumeDown maps to text only when IsWired is false; when it is true, control
                    // falls through to the exception below.
                    if (!IsWired)
                    {
                        if (gesture.IsShortPress())
                        {
                            return DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessRightVolumeDownShort);
                        }
                        if (gesture.IsExtendedPress())
                        {
                            return DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessLeftVolumeDownExtended);
                        }
                    }
                    break;
            }

            // The message includes IsWired as well, since that flag decides the branch for both
            // switch types.
            throw new NotImplementedException("User Controls: Program (Binaural) not mapped to a string (" + "UserControlGesture" + "=" + controlAttributes.Gesture.ToString() + ", " + "SwitchType" + "=" + config.SwitchType + ", " + "IsWired" + "=" + IsWired + ")");
        }

        /// <summary>
        /// Returns an empty string when no eligible instrument has an automatic environment, so the
        /// caller can append the result unconditionally.
        /// </summary>
        private string CreateAutoPhoneAutoCoilText(bool newLine)
        {
            StringBuilder sb = new StringBuilder();

            // A side counts when one of its environment presets is automatic and the instrument is
            // not a CROS transmitter. The result is compared below against None and Binaural, and
            // any other value names a single side.
            FittingSide autoSide = SupportedInstruments.GetTrueSide(fi => fi.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets.Any(m => m.Environment.Position.IsAutomaticEnvironment) && fi.VirtualHearingAid.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Transmitter);

            if (autoSide != FittingSide.None)
            {
                if (newLine)
                {
                    sb.AppendLine();
                }
                // If this is for both sides, don't print the side spelled out
                if (autoSide == FittingSide.Binaural)
                {
                    // Binaural uses the sideless string; otherwise the side name fills the
                    // one-side template.
                    sb.Append(DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessAutoEnvironments));
                }
                else
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_FittingGuide_AccessAutoEnvironmentOneSide), GetLowercaseSideString(autoSide));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the subsection list from scratch, so a subsection disappears once no instrument
        /// qualifies.
        /// </summary>
        private void CreateSubSections()
        {
            var sections = new List<DeviceGuideSubSectionViewModel>();

            // The null-conditional chain treats a missing instrument, hearing aid, feature or
            // setting as not enabled rather than throwing.
            if (Instruments.Enumerate().Any(fi => fi?.VirtualHearingAid?.GetComponent<IAdaptiveTuningFeature>()?.AlwaysOnAdaptiveTuning?.Position == true))
            {
                var bluetoothConnectionType = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.Bundle_ProFitOLD_attachResult_15413), UIConfigurationManager.GetMobileApplication());
                var andGlide = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitOLD_migration_48257);
                var bluetoothWireless = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.Bundle_ProFitOLD_attachResult_15412), andGlide);
                // IsWired selects the wireless text, which has the second translated phrase
                // inserted; otherwise the text names the mobile application returned by
                // UIConfigurationManager.
                DeviceGuideSubSectionViewModel widexSection = new DeviceGuideSubSectionViewModel { Header = DeviceGuideTranslator.GetString(ProFitStringKeys.Bundle_ProFitOLD_attachResult_15410), Text = IsWired ? bluetoothWireless : bluetoothConnectionType };
                sections.Add(widexSection);

            }

            SubSections = sections;
        }
    }
}
