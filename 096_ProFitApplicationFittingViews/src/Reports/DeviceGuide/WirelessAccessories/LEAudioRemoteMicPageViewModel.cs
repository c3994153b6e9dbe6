/*
 * Builds the device guide page data for the LE Audio remote microphone. When MEF creates the view
 * model with a fitting context, the constructor fills an image-with-legend view model with the
 * remote mic image type, a translated title and seven translated legend entries. The resulting
 * object is exposed through ImageWithLegendViewModel for binding.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// Exported under its own type, and NonShared makes the container create a new instance for
    /// every import instead of reusing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LEAudioRemoteMicPageViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// MEF calls this constructor and supplies the context, which is passed straight to
        /// BinauralFittingViewModel.
        /// </summary>
        [ImportingConstructor]

        public LEAudioRemoteMicPageViewModel(IFittingViewModelContext context) : base(context)
        {
            // Each translation is looked up once, here, and kept as a plain string in the list.
            // Entries keep the order written, so the key ending in 4 sits third, ahead of the key
            // ending in 3.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
                                       {
                                           ImageType = AccessoryImageType.LEAudioRemoteMic,
                                           LegendItems = new List<string>
                                                         {
                                                             DeviceGuideTranslator.GetString(
                                                                 Description_Accessory_LEAudioRemoteMic_Legend_1),
                                                             DeviceGuideTranslator.GetString(
                                                                 Description_Accessory_LEAudioRemoteMic_Legend_2),
                                                             DeviceGuideTranslator.GetString(
                                                                 Description_Accessory_LEAudioRemoteMic_Legend_4),
                                                             DeviceGuideTranslator.GetString(
                                                                 Description_Accessory_LEAudioRemoteMic_Legend_3),
                                                             DeviceGuideTranslator.GetString(
                                                                 Description_Accessory_LEAudioRemoteMic_Legend_5),
                                                             DeviceGuideTranslator.GetString(
                                                                 Description_Accessory_LEAudioRemoteMic_Legend_6),
                                                             DeviceGuideTranslator.GetString(
                                                                 Description_Accessory_LEAudioRemoteMic_Legend_7)
                                                         },
                                           Title = DeviceGuideTranslator.GetString(Description_Accessory_LEAudioRemoteMic_Description)
                                       };
        }

        /// <summary>
        /// The setter is public, so callers may replace the object built by the constructor.
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
    }
}
