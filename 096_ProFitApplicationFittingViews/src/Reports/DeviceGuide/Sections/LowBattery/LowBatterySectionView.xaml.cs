/*
 * Pairs a WPF user control with the view model for the Device Guide low-battery section. The view
 * model is exported through MEF as a non-shared part, so each import gets a new instance. It hands
 * all its imported dependencies unchanged to DeviceGuideSectionViewModel and overrides only
 * availability.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.LowBattery
{
    /// <summary>
    /// Interaction logic for LowBatterySectionView.xaml
    /// </summary>
    public partial class LowBatterySectionView : UserControl
    {
        public LowBatterySectionView()
        {
            // InitializeComponent loads the markup compiled from the paired XAML file, and named
            // elements in it cannot be used before this call.
            InitializeComponent();
        }
    }

    /// <summary>
    /// MVVM View Model for the Device Guide Low Battery section.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LowBatterySectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// MEF constructor
        /// </summary>
        [ImportingConstructor]
        public LowBatterySectionViewModel(IFittingViewModelContext context,
            ConfigurationPanelViewModel configurationPanelViewModel,
            SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel,
            LEAudioAccessoriesViewModel leAudioAccessoriesViewModel,
            FittingViews.Indicators.IndicatorsViewModel indicatorsViewModel)
            : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        /// <summary>
        /// The section is offered only when the inherited IsCrosFitting flag is true; nothing else
        /// is checked here.
        /// </summary>
        public override bool IsAvailable => IsCrosFitting;
    }
}
