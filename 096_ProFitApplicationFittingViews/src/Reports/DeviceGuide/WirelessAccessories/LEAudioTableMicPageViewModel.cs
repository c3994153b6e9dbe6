/*
 * Builds the device guide page data for the LE Audio table microphone. Once MEF constructs the
 * view model with a fitting context, the constructor sets up an image-with-legend view model
 * holding the table mic image type, a translated title and ten translated legend entries. The
 * result is exposed as ImageWithLegendViewModel.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// The container makes one new instance per import, since the creation policy is NonShared.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LEAudioTableMicPageViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// The container picks this constructor and passes the context on to
        /// BinauralFittingViewModel.
        /// </summary>
        [ImportingConstructor]

        public LEAudioTableMicPageViewModel(IFittingViewModelContext context) : base(context)
        {
            // Legend order is the list order: three numbered legend keys, then the mode, volume,
            // mute, mirror and replay titles. The two mute descriptions and the replay title reuse
            // FittingScreen keys instead of accessory keys. Each string is translated once, at
            // construction, and stored.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
                                       {
                                           ImageType = AccessoryImageType.LEAudioTableMic,
                                           LegendItems = new List<string>
                                                         {
                                                             DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_Legend_1),
                                                             DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_Legend_2),
                                                             DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_Legend_3),
                                                             DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_SelectSimpleMode_Title),
                                                             DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_SelectConversationMode_Title),
                                                             DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_AdjustVolume_Title),
                                                             DeviceGuideTranslator.GetString(FittingScreen_MuteNeedButton_Selected_Description),
                                                             DeviceGuideTranslator.GetString(FittingScreen_MuteNeedButton_Unselected_Description),
                                                             DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_Mirror_Title),
                                                             DeviceGuideTranslator.GetString(FittingScreen_Replay_Title)
                                                         },
                                           Title = DeviceGuideTranslator.GetString(Description_Accessory_LEAudioTableMic_Description)
                                       };
        }

        /// <summary>
        /// The property is settable from outside, so the object built by the constructor can be
        /// swapped.
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
    }
}
