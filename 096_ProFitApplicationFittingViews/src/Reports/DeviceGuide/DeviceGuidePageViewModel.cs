/*
 * Base for the device guide page view models. It fills a left and a right device summary (name,
 * serial number and picture) from the binaural fitting context. It also holds the one static
 * translator that the pages use for their texts. SetDeviceGuideTranslator has to run before any
 * page is constructed, because the constructors here and in derived pages read that translator.
 * Instrument names join the marketed product name with a style or duplex label and a receiver CROS
 * suffix. Pictures fall back to a bundled placeholder when no product image is found.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.ProductSelection;
using ProFitStringEnums;
using System.Windows.Media.Imaging;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public abstract class DeviceGuidePageViewModel : BinauralFittingViewModel
    {
        private DeviceInfoViewModel _leftDevice;
        private DeviceInfoViewModel _rightDevice;

        /// <summary>
        /// LeftDevice and RightDevice are never null after construction. For a missing side, only
        /// HasDevice is set, and the name, serial number and image stay unset.
        /// </summary>
        protected DeviceGuidePageViewModel(IFittingViewModelContext context) : base(context)
        {
            // Setup Left Device
            LeftDevice = new DeviceInfoViewModel
            {
                HasDevice = HasLeftDevice
            };

            // Left data if needed
            if (HasLeftDevice)
            {
                LeftDevice.DeviceName = GetInstrumentName(LeftFI);
                LeftDevice.SerialNumber = LeftFI.SerialNumber;
                LeftDevice.DeviceImage = GetImagePath(LeftFI.VirtualHearingAid.HearingAidConfiguration, LeftFI.Side);
            }

            // Setup Right Device
            RightDevice = new DeviceInfoViewModel
            {
                HasDevice = HasRightDevice
            };

            // Right data if needed
            if (HasRightDevice)
            {
                RightDevice.DeviceName = GetInstrumentName(RightFI);
                RightDevice.SerialNumber = RightFI.SerialNumber;
                RightDevice.DeviceImage = GetImagePath(RightFI.VirtualHearingAid.HearingAidConfiguration, RightFI.Side);
            }
        }

        /// <summary>
        /// Static and shared by every instance of the derived pages. Replacing it affects only
        /// texts resolved afterwards; texts already resolved keep the old language.
        /// </summary>
        public static DeviceGuideTranslatorInstance DeviceGuideTranslator { get; private set; }

        public static void SetDeviceGuideTranslator(string targetAudience, string locale)
        {
            DeviceGuideTranslator = new DeviceGuideTranslatorInstance(targetAudience, locale);
        }

        /// <summary>
        /// Example: a receiver CROS config with a non-unilateral style gives the product name, a
        /// space, the style name, a space and the receiver CROS text. A unilateral style uses the
        /// duplex text in place of the style. A Single CROS config throws all of that away and uses
        /// only the display name of the instrument's side.
        /// </summary>
        private string GetInstrumentName(IFittingInstrument fittingInstrument)
        {
            var config = NGDataUtils.GetMarketedConfiguration(fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);
            FitDepth fitDepth = fittingInstrument.VirtualHearingAid.GetFitDepth();
            StringBuilder nameBuilder = new StringBuilder();
            nameBuilder.Append(NGTranslationUtils.GetMarketedProductName(config, fittingInstrument?.VirtualHearingAid));

            if (config.CrosDeviceType != CrosDeviceType.Single)
            {
                var styleOrDuplexString = config.Style == Style.Unilateral ? UITranslator.GetString(ProFitStringKeys.Duplex) : NGTranslationUtils.GetMarketedStyleName(config, fitDepth);
                nameBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " {0}", styleOrDuplexString);
            }

            if (config.CrosDeviceType == CrosDeviceType.Single)
            {
                // name + side
                nameBuilder.Clear();
                nameBuilder.Append(fittingInstrument.Side == Side.Left ? LeftInstrumentInfo.DisplayName : RightInstrumentInfo.DisplayName);
            }
            else if (config.CrosDeviceType == CrosDeviceType.RX)
            {
                nameBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " {0}", DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_RxCros));
            }

            return nameBuilder.ToString();
        }

        public DeviceInfoViewModel LeftDevice
        {
            get { return _leftDevice; }
            set { SetProperty(ref _leftDevice, value); }
        }

        public DeviceInfoViewModel RightDevice
        {
            get { return _rightDevice; }
            set { SetProperty(ref _rightDevice, value); }
        }

        /// <summary>
        /// Falls back to the bundled placeholder image when the product image lookup returns null,
        /// so a device that is present always gets a picture.
        /// </summary>
        private BitmapImage GetImagePath(IHearingAidConfiguration hearingAidConfiguration, Side side)
        {
            return ProductImageUtils.GetUserControlDeviceImage(hearingAidConfiguration, side) ?? GetImagePath_NoImage();
        }

        private BitmapImage GetImagePath_NoImage()
        {
            string srcProFitImages = "pack://application:,,,/ProFit.App;component/Reports/DeviceGuide/Images/NoImage.png";

            return new BitmapImage(new Uri(srcProFitImages));
        }

        /// <summary>
        /// Only Left and Right map to the translated abbreviations. Any other FittingSide value
        /// gives an empty string.
        /// </summary>
        protected static string GetLowercaseSideString(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Left:
                    return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LeftAbbreviation);
                case FittingSide.Right:
                    return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_RightAbbreviation);
            }
            return String.Empty;
        }
    }
}
