/*
 * Pairs the WPF page for the remote microphone plus accessory with an exportable view model that
 * supplies the accessory picture, its title and a legend of eight captions. The composition
 * container creates a new view model on each import. All texts come from the static translator of
 * the base view model and are resolved once, in the constructor.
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
    /// Interaction logic for DeviceGuideRemoteMicPlusPage.xaml
    /// </summary>
    public partial class DeviceGuideRemoteMicPlusPage : UserControl
    {
        public DeviceGuideRemoteMicPlusPage()
        {
            InitializeComponent();
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceGuideRemoteMicPlusPageViewModel : DeviceGuidePageViewModel
    {
        [ImportingConstructor]
        public DeviceGuideRemoteMicPlusPageViewModel(IFittingViewModelContext context) : base(context)
        {
            // Uses AccessoryImageType.ParisMfa for the picture. The eight captions follow the
            // order they appear in the legend, from the Bluetooth push button to the mic mute
            // button, so reordering them changes the legend on the page.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
                                {
                                    ImageType = AccessoryImageType.ParisMfa,
                                    LegendItems = new List<string>
                                                        {
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_BluetoothLPushButton),
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_MicrophoneDialMiddle),
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_LeftMFAButton),
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_Lamp),
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_CellPhoneStyleCover),
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_PhoneIndicatorLight),
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_VolumeControl),
                                                            DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisMfa_MicMuteButton)
                                                        },
                                    Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_RemoteMicPlusTitle)
                                };
                   
        }

        /// <summary>
        /// The setter is public, but this auto-property raises no change notification. A
        /// replacement made after binding is not shown without a rebind.
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
    }
}
