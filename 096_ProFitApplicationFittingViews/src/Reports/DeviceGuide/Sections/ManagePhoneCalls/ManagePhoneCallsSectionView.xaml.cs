/*
 * Holds the view and MEF-exported, non-shared view model for the Device Guide phone-call section.
 * Availability and the narrative text are both read live from the virtual hearing aids of the
 * instruments on SupportedSide. Availability depends on the phone-call contextual UI setting, and
 * the narrative depends on the IsScifEnabled setting. Nothing is cached, so each read reflects the
 * current settings.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;

using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.UserControls;

using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;

using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.ManagePhoneCalls
{
    /// <summary>
    /// Interaction logic for ManagePhoneCallsSectionView.xaml
    /// </summary>
    public partial class ManagePhoneCallsSectionView : UserControl
    {
        public ManagePhoneCallsSectionView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// MVVM View Model for the Device Guide Manage Phone Calls section.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManagePhoneCallsSectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// MEF constructor
        /// </summary>
        [ImportingConstructor]
        public ManagePhoneCallsSectionViewModel(IFittingViewModelContext context,
            ConfigurationPanelViewModel configurationPanelViewModel,
            SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel,
            LEAudioAccessoriesViewModel leAudioAccessoriesViewModel,
            FittingViews.Indicators.IndicatorsViewModel indicatorsViewModel)
            : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        /// <summary>
        /// Any means one instrument with the setting on is enough. A missing hearing aid, feature
        /// or setting counts as off through the ?? false fallback, so an empty side view yields
        /// false and hides the section.
        /// </summary>
        public override bool IsAvailable => Instruments.ViewFrom(SupportedSide).Any(fi => fi.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsPhoneCallContextualUIEnabled?.Position ?? false);

        public string ManagePhoneCallsDescription
        {
            get
            {
                // All needs every instrument on SupportedSide to report IsScifEnabled on; a single
                // off or missing value selects the disabled wording. With no instruments at all,
                // All returns true, so the regular narrative is used.
                if (!Instruments.ViewFrom(SupportedSide).All(fi => fi.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled?.Position ?? false))
                {
                    // Both branches return text looked up through DeviceGuideTranslator, so the
                    // result follows the translator's current language.
                    return DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_MYZENROVIO_MANAGEPHONECALLS_SECTION_NARRATIVE_1_SCIF_DISABLED);
                }
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_MYZENROVIO_MANAGEPHONECALLS_SECTION_NARRATIVE_1);
            }
        }
    }
}
