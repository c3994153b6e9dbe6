/*
 * Code-behind for a UserControl that only loads its XAML, plus a MEF-exported view model that
 * builds the image-and-legend data for the LEAudioTableMic accessory image. At construction the
 * view model translates ten legend labels and a title through DeviceGuideTranslator. It stores
 * them in an AccessoryImageWithLegendControlViewModel, exposed through ImageWithLegendViewModel.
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
    /// Interaction logic for DeviceGuideLEAudioTableMicPage.xaml
    /// </summary>
    public partial class DeviceGuideLEAudioTableMicPage : UserControl
    {
        public DeviceGuideLEAudioTableMicPage()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Exported under its own type with NonShared creation, so every import gets a separate
    /// instance with its own legend list.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceGuideLEAudioTableMicPageViewModel : DeviceGuidePageViewModel
    {
        /// <summary>
        /// The container supplies the context, which is passed straight to the base constructor;
        /// that constructor runs before the legend is built.
        /// </summary>
        [ImportingConstructor]
        public DeviceGuideLEAudioTableMicPageViewModel(IFittingViewModelContext context) : base(context)
        {
            // Ten labels in fixed order. Most keys are specific to the table mic, while power,
            // mute, top and bottom reuse common keys (Data_Common_Power and the AccCommon ones).
            // The strings are resolved once here, so the list holds plain text, and reordering
            // entries changes which label each legend position receives.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel()
            {
                ImageType = AccessoryImageType.LEAudioTableMic,
                LegendItems = new List<string>() { DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_TableMic_Legend_MuteIndicator),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Data_Common_Power),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.AccCommon_Mute),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_TableMic_Legend_VolumeUp),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_TableMic_Legend_VolumeDown),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.AccCommon_Top),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_TableMic_Legend_AllowDisallowStreaming),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_TableMic_Legend_SuspendToggleStreaming),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_TableMic_Legend_FitterDefinedControl),
                                                   DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.AccCommon_Bottom),
                },
                Title = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LEAudio_TableMic)
            };
        }

        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
    }
}
