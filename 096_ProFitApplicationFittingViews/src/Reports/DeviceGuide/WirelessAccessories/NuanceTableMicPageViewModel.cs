using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// This class is the view model for the NuanceTableMicPageView. It will populate the viewModel with all information and make its available for
    /// the binding engine to read and use when the page is instantiated.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class NuanceTableMicPageViewModel : BinauralFittingViewModel
    {
        #region Constructors

        /// <summary>
        /// Initialize the ViewModel before the Part is instantiated. This method will retrieve all the right values and format it to be used in the view itself.
        /// </summary>
        /// <param name="context"></param>
        [ImportingConstructor]
        public NuanceTableMicPageViewModel(IFittingViewModelContext context)
            : base(context)
        {
            // Eleven legend strings are translated once at construction, in numbered order; the
            // view lists them in the same order, so inserting a key shifts every entry after it.
            // The trailing comma after the eleventh item is allowed by the collection initializer.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
            {
                ImageType = AccessoryImageType.NuanceTableMic,

                LegendItems = new List<string>()
                {
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem1),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem2),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem3),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem4),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem5),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem6),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem7),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem8),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem9),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem10),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicLegendItem11),
                },

                Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_NuanceTableMicPageTitle)
            };
        }
        #endregion

        #region Properties

        /// <summary>
        /// Getter and setter for the ImageWithLegendViewModel of the NuanceTableMic product
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
        #endregion
    }
}
