using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFit.Framework.Utils;
using System.Linq;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// This class is the view model for the TVStreamerPageView. It will populate the viewModel with all information and make its available for
    /// the binding engine to read and use when the page is instantiated.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class TVStreamerPageViewModel : BinauralFittingViewModel
    {
        #region Properties

        /// <summary>
        /// Getter and setter for the ImageWithLegendViewModel of the TVStreamer product
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initialize the ViewModel before the Part is instantiated. This method will retrieve all the right values and format it to be used in the view itself.
        /// </summary>
        /// <param name="context"></param>
        [ImportingConstructor]
        public TVStreamerPageViewModel(IFittingViewModelContext context)
            : base(context)
        {
            // A single instrument with LE Audio accessory support is enough to switch the whole
            // page to the LE Audio image, legend and title; with no instruments, Any is false and
            // the other branch is used.
            bool isLeAudio = context.Instruments.Any(fi => fi.VirtualHearingAid.SupportsLEAudioAccessories());

            if (isLeAudio)
            {
                // The LE Audio legend reuses items 1 and 3 but puts its own fourth item in the
                // middle, so its order differs from the other branch.
                ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
                {
                    ImageType = AccessoryImageType.AftonTvs,

                    LegendItems = new List<string>()
                {
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerLegendItem1),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerLeAudioLegendItem4),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerLegendItem3)
                },
                    Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerLeAudioPageTitle)
                };
            }
            else
            {
                // The default legend lists items 1, 3 and 4 in that order; item 2 is not shown on
                // either variant.
                ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
                {
                    ImageType = AccessoryImageType.ParisTvs,

                    LegendItems = new List<string>()
                {
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerLegendItem1),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerLegendItem3),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerLegendItem4)
                },

                    Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_TvStreamerPageTitle)
                };
            }

        }
        #endregion
    }
}
