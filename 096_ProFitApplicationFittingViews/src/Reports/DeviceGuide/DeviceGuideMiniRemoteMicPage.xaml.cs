/*
 * Pairs a WPF page for the mini remote microphone with an exportable view model that describes the
 * accessory picture and its legend. The composition container creates a new view model on each
 * import. Its constructor fills the legend from the shared device guide translator, so that
 * translator must be set before composition creates the view model.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.MVC.Models;
using ProFit.Controls.General.Support;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Interaction logic for DeviceGuideMiniRemoteMicPage.xaml
    /// </summary>
    public partial class DeviceGuideMiniRemoteMicPage : UserControl
    {
        public DeviceGuideMiniRemoteMicPage()
        {
            InitializeComponent();
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceGuideMiniRemoteMicPageViewModel : DeviceGuidePageViewModel
    {
        [ImportingConstructor]
        public DeviceGuideMiniRemoteMicPageViewModel(IFittingViewModelContext context) : base(context)
        {
            // Builds the legend once, at construction. The four captions are listed in display
            // order. The title uses the same translator, so all texts follow the audience and
            // locale that were set last before this object was created.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
                                            {
                                                ImageType = AccessoryImageType.MiniRemoteMic,
                                                LegendItems = new List<string>
                                                                   {
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_10Buttons),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Microphone),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Battery),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Microphone_MemoryButton)
                                                                   },
                                               Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MiniRemoteTitle)
                                            };
        }

        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
    }
}
