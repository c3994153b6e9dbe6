using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// This class is the view model for the MiniRemoteMicPageView. It will populate the viewModel with all information and make its available for
    /// the binding engine to read and use when the page is instantiated.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class MiniRemoteMicPageViewModel : BinauralFittingViewModel
    {
        #region Constructors

        /// <summary>
        /// Initialize the ViewModel before the Part is instantiated. This method will retrieve all the right values and format it to be used in the view itself.
        /// </summary>
        /// <param name="context"></param>
        [ImportingConstructor]
        public MiniRemoteMicPageViewModel(IFittingViewModelContext context)
            : base(context)
        {
            // The legend, image and title are fixed when the part is built, so a page always shows
            // the four legend strings in this order, translated once at construction.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
            {
                ImageType = AccessoryImageType.MiniRemoteMic,

                LegendItems = new List<string>()
                {
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MiniRemoteMicLegendItem1),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MiniRemoteMicLegendItem2),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MiniRemoteMicLegendItem3),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MiniRemoteMicLegendItem4)
                },

                Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MiniRemoteMicPageTitle)
            };
        }
        #endregion

        #region Properties

        /// <summary>
        /// Getter and setter for the ImageWithLegendViewModel of the MiniRemoteMic product
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
        #endregion    
    }
}
