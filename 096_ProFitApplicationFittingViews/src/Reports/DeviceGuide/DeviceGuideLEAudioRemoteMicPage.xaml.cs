/*
 * Pairs a code-behind UserControl, which only loads its XAML, with a MEF-exported view model that
 * builds the page's image-and-legend data. The view model picks the LEAudioRemoteMic image type
 * and fills the legend and title with translated strings at construction. It exposes the result
 * through ImageWithLegendViewModel.
 */
using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFitStringEnums;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using static ProFit.Application.FittingViews.Reports.DeviceGuide.DeviceGuidePageViewModel;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Interaction logic for DeviceGuideLEAudioRemoteMicPage.xaml
    /// </summary>
    public partial class DeviceGuideLEAudioRemoteMicPage : UserControl
    {
        public DeviceGuideLEAudioRemoteMicPage()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// MEF exports this class under its own type; NonShared makes the container create a new
    /// instance, with freshly translated strings, for each import.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceGuideLEAudioRemoteMicPageViewModel : DeviceGuidePageViewModel
    {
        /// <summary>
        /// MEF calls this constructor and supplies the context, which is passed unchanged to the
        /// base class.
        /// </summary>
        [ImportingConstructor]
        public DeviceGuideLEAudioRemoteMicPageViewModel(IFittingViewModelContext context) : base(context)
        {
            // Seven legend labels are looked up once, here, by string key. The list keeps this
            // order, so reordering the keys changes which label each legend position gets.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel()
            {
                ImageType = AccessoryImageType.LEAudioRemoteMic,
                LegendItems = new List<string>() { DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Legend_Mute),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Legend_VolumeUp),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Legend_VolumeDown),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Legend_AudioStreamingControl),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Legend_MajorButtonF2),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Legend_USBCPort),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Legend_DiscreetTapControlSpace)
                },
                Title = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_RemoteMic_Momic)
            };
        }

        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
    }
}
