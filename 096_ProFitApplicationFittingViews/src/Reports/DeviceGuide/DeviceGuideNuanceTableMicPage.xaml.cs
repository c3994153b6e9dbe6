/*
 * Pairs the WPF page for the table microphone accessory with an exportable view model that holds
 * the picture, title and legend shown on that page. Each import gets a new view model. The base
 * constructor first fills the left and right device details. This constructor then builds the
 * legend from the shared static translator, which must already be set.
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
    /// Interaction logic for DeviceGuideNuanceTableMicPage.xaml
    /// </summary>
    public partial class DeviceGuideNuanceTableMicPage : UserControl
    {
        public DeviceGuideNuanceTableMicPage()
        {
            InitializeComponent();
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceGuideNuanceTableMicPageViewModel : DeviceGuidePageViewModel
    {
        [ImportingConstructor]
        public DeviceGuideNuanceTableMicPageViewModel(IFittingViewModelContext context) : base(context)
        {
            // The eleven captions are kept in the order they appear next to the picture, so adding
            // or moving an entry changes the legend on the page. All strings are resolved here,
            // once, so a later change of translator does not update a view model that already
            // exists.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
            {
                ImageType = AccessoryImageType.NuanceTableMic,
                LegendItems = new List<string>
                                                                   {
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_VolumeControl),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MirrorImage),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Battery),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_OptionButton),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_PowerOnOffSwitch),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ProgramButton),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MicrophoneInputs),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ChargingIndicator),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TableMicBatteryChargingPort),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_PowerAdapterPort),
                                                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_PlugUsbCable)
                                                                   },
                                               Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicTitle)
            };
        }

        /// <summary>
        /// The setter is public, but this auto-property raises no change notification. A
        /// replacement made after the view has bound is not picked up without a rebind.
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
    }
}
