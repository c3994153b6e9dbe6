using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// This class is the view model for the RemoteMicPlusPageView. It will populate the viewModel with all information and make its available for
    /// the binding engine to read and use when the page is instantiated.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class RemoteMicPlusPageViewModel : BinauralFittingViewModel
    {
        #region Constructors

        /// <summary>
        /// Initialize the ViewModel before the Part is instantiated. This method will retrieve all the right values and format it to be used in the view itself.
        /// </summary>
        /// <param name="context"></param>
        [ImportingConstructor]
        public RemoteMicPlusPageViewModel(IFittingViewModelContext context)
            : base(context)
        {
            // This page uses the ParisMfa image and the Mfa legend keys while its title comes from
            // the RemoteMicPlus key, so image, legend and title are chosen independently. The
            // eight entries keep their numbered order.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
            {
                ImageType = AccessoryImageType.ParisMfa,

                LegendItems = new List<string>()
                {
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem1),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem2),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem3),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem4),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem5),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem6),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem7),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_MfaLegendItem8)
                },

                Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_RemoteMicPlusPageTitle)
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Getter and setter for the ImageWithLegendViewModel of the RemoteMicPlus product
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
        #endregion
    }
}
