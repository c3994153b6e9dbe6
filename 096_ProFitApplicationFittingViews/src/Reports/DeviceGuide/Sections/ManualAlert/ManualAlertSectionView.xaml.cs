/*
 * Builds the Device Guide manual-alert section from the user-control gestures whose selected
 * function is a manual emergency alert. The section is available when such a gesture exists on
 * either side. On activation the view model first runs the base activation and collects the
 * matching left and right gestures into descriptors. It then renders them to text through a
 * one-side callback and a binaurally-equal callback. Finally it builds a two-column memory table
 * from the manual fall-management indicator. The text and table are bindable properties that are
 * filled only during activation.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.ManualAlert
{
    /// <summary>
    /// Interaction logic for ManualAlertSectionView.xaml
    /// </summary>
    public partial class ManualAlertSectionView : UserControl
    {
        public ManualAlertSectionView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// MVVM View Model for the Device Guide Manual Alert section.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [SuppressMessage("Style", "S101:Rename class to not use acronym", Justification = "Manual is not an acronym, Alert is not an acronym")]
    public class ManualAlertSectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// Stays null until SetActive runs while the section is available.
        /// </summary>
        private DualStyleTextBlockViewModel? _manualAlertText;

        private GenericTableViewModel? _manualAlertTableViewModel;

        /// <summary>
        /// MEF constructor
        /// </summary>
        [ImportingConstructor]
        public ManualAlertSectionViewModel(IFittingViewModelContext context,
            ConfigurationPanelViewModel configurationPanelViewModel,
            SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel,
            LEAudioAccessoriesViewModel leAudioAccessoriesViewModel,
            FittingViews.Indicators.IndicatorsViewModel indicatorsViewModel)
            : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        /// <summary>
        /// Each read calls GetGestures again, so availability always reflects the current gesture
        /// assignments.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                // Left is checked first, and right is queried only when left has no matching
                // gesture. The result is true if either side has at least one.
                if (!GetGestures(Side.Left).Where(x => x.SelectedFunction.IsManualEmergencyAlert()).Any())
                {
                    return GetGestures(Side.Right).Where(x => x.SelectedFunction.IsManualEmergencyAlert()).Any();
                }
                return true;
            }
        }

        /// <summary>
        /// Gets/sets the Manual Alert section text
        /// </summary>
        public DualStyleTextBlockViewModel? ManualAlertText
        {
            get => _manualAlertText;
            set => SetProperty(ref _manualAlertText, value);
        }

        /// <summary>
        /// Gets/sets the memory table for Manual Alert
        /// </summary>
        public GenericTableViewModel? ManualAlertTableViewModel
        {
            get => _manualAlertTableViewModel;
            set => SetProperty(ref _manualAlertTableViewModel, value);
        }

        /// <summary>
        /// Runs the base activation, then rebuilds the text and table only if a manual-alert
        /// gesture currently exists; otherwise both properties keep their previous values.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            // Get the gestures that setup for manual emergency alert
            if (IsAvailable)
            {
                // Where is lazy, so the filter runs when BuildListOfGestureDescriptors enumerates
                // these sequences.
                var leftControls = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsManualEmergencyAlert());

                var rightControls = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsManualEmergencyAlert());
                // Left and right matches are combined into one list of UserControlAttributes
                // descriptors for the text builder below.
                var descriptors = this.BuildListOfGestureDescriptors(leftControls, rightControls);
                ManualAlertText = BuildManualAlertSectionStrings(descriptors);

                // FirstOrDefault gives null when no manual fall-management indicator is among the
                // composite indicators; that null is passed unchanged to both column factories.
                FallManagementIndicatorViewModel? indicatorViewModel = _indicatorsViewModel.CompositeIndicatorContainerViewModel.CompositeIndicators.OfType<ManualFallManagementIndicatorViewModel>().FirstOrDefault();
                // Column order is the table's column order: the event column first, then the
                // text-to-speech-supported column.
                var columns = new System.Collections.Generic.List<GenericTableColumnFactory>()
                {
                    new DeviceGuideIndicatorEventColumnFactory(indicatorViewModel),
                    new DeviceGuideTextToSpeechSupportedIndicatorColumnFactory(indicatorViewModel, false)
                };

                // The table is built over all Instruments, not only the side whose gestures
                // matched.
                ManualAlertTableViewModel = new GenericTableViewModel(Instruments, columns);
            }
        }

        private DualStyleTextBlockViewModel? BuildManualAlertSectionStrings(System.Collections.Generic.IList<UserControlAttributes> descriptors)
        {
            // Passes the descriptors and both string callbacks to
            // BuildTextFromUserControlAttributes, which chooses which callback to apply. The
            // inherited _textToBold is passed so DualStyleTextBlockViewModel can style those parts
            // differently.
            return new DualStyleTextBlockViewModel(
                this.BuildTextFromUserControlAttributes(
                    descriptors,
                    CreateManualAlertStringsForOneSide,
                    CreateManualAlertStringsForBinaurallyEqualSettings),
            _textToBold);
        }

        /// <summary>
        /// Creates the Manual Alert section text for one side
        /// </summary>
        /// <param name="controlAttributes">The <see cref="UserControlAttributes"/> needed to determine the functionality</param>
        /// <returns>The Manual Alert section text for one side</returns>
        private string? CreateManualAlertStringsForOneSide(UserControlAttributes controlAttributes)
        {
            // The lowercase side text fills the {0} placeholder of whichever narrative is chosen.
            string side = DeviceGuideSectionViewModel.GetLowercaseSideString(controlAttributes.Side);
            // If the gesture is not an extended press, or the switch type is neither one-switch
            // nor two-switch, this empty string is returned.
            string manualAlertText = string.Empty;

            // Reads the circuit configuration of the instrument on the descriptor's own side, so
            // left and right can yield different narratives.
            var circuitConfiguration = Instruments[controlAttributes.Side].VirtualHearingAid.HearingAidConfiguration.CircuitConfiguration;
            // For example, an extended press on a one-switch instrument on the left side selects
            // the SWITCH1_LONGPRESS narrative formatted with the lowercase left text.
            if (controlAttributes.Gesture.IsExtendedPress() && circuitConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.OneSwitch)
            {
                manualAlertText = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_MYZENROVIO_MANUALALERT_SECTION_NARRATIVE_CAREGIVER_NOTIFICATION_SWITCH1_LONGPRESS), side);
            }
            else if (controlAttributes.Gesture.IsExtendedPress() && circuitConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoSwitch)
            {
                // A two-switch instrument gets the narrative that also covers a short press on the
                // second switch.
                manualAlertText = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_MYZENROVIO_MANUALALERT_SECTION_NARRATIVE_CAREGIVER_NOTIFICATION_SWITCH1_LONGPRESS_SWITCH2_SHORTPRESS), side);
            }

            // The method returns an empty string rather than null when no case matches.
            return manualAlertText;
        }

        /// <summary>
        /// Creates the Manual Alert section text for binaurally equal settings
        /// </summary>
        /// <param name="controlAttributes">The <see cref="UserControlAttributes"/> needed to determine the functionality</param>
        /// <returns>The Manual Alert section text for binaurally equal settings for both sides</returns>
        private string? CreateManualAlertStringsForBinaurallyEqualSettings(UserControlAttributes controlAttributes)
        {
            // Unlike the one-side version, nothing is formatted into these strings, because the
            // _BIN narratives carry no side placeholder.
            string manualAlertText = string.Empty;

            // It is expected that both vha circuit configurations are the same
            var circuitConfiguration = GetACurrentFittingInstrument().VirtualHearingAid.HearingAidConfiguration.CircuitConfiguration;
            // The same two cases as the one-side version apply, but the switch type is read from a
            // single current instrument on behalf of both sides.
            if (controlAttributes.Gesture.IsExtendedPress() && circuitConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.OneSwitch)
            {
                manualAlertText = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_MYZENROVIO_MANUALALERT_SECTION_NARRATIVE_CAREGIVER_NOTIFICATION_SWITCH1_LONGPRESS_BIN);
            }
            else if (controlAttributes.Gesture.IsExtendedPress() && circuitConfiguration.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoSwitch)
            {
                manualAlertText = DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_MYZENROVIO_MANUALALERT_SECTION_NARRATIVE_CAREGIVER_NOTIFICATION_SWITCH1_LONGPRESS_SWITCH2_SHORTPRESS_BIN);
            }

            // An empty string is returned when the gesture is not an extended press or the switch
            // type matches neither case.
            return manualAlertText;
        }
    }
}
