/*
 * Builds the Device Guide section that shows each ear's device name, serial number and product
 * image. The constructor fills one DeviceInfoViewModel per side, once. HasDevice comes from the
 * base class's HasLeftDevice or HasRightDevice. The other fields are set only when that side has a
 * device, using GetInstrumentName and GetImagePath. Both view models are exposed through
 * properties that go through SetProperty.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.DeviceInformation
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Windows.Media.Imaging;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.Features.AcousticOptions;
    using ProFitStringEnums;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
    using ProFit.Framework.Components;
    using Framework.Utils;
    using ProductSelection;

    /// <summary>
    /// Exported to MEF as a non-shared part, so each import gets its own instance and its own data,
    /// captured when the constructor runs.
    /// </summary>
    [Export][PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceInformationSectionViewModel : DeviceGuideSectionViewModel
    {
        #region Fields
        private DeviceInfoViewModel _leftDevice;
        private DeviceInfoViewModel _rightDevice;
        #endregion

        #region Constructor
        [ImportingConstructor]
        public DeviceInformationSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel, SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel)
            : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
            // When a side has no device, only HasDevice is set, to false. The name, serial number
            // and image are not assigned here.
            LeftDevice = new DeviceInfoViewModel
            {
                HasDevice = HasLeftDevice,
            };

            // LeftFI is read only inside this guard, so a missing left instrument is never
            // touched.
            if (HasLeftDevice)
            {
                LeftDevice.DeviceName = GetInstrumentName(LeftFI);

                LeftDevice.SerialNumber = LeftFI.SerialNumber;
                // The image lookup uses the instrument's hearing-aid configuration and its own
                // Side.
                LeftDevice.DeviceImage = GetImagePath(LeftFI.VirtualHearingAid.HearingAidConfiguration, LeftFI.Side);
            }

            RightDevice = new DeviceInfoViewModel
            {
                HasDevice = HasRightDevice,
            };

            // The right side follows the same steps as the left, using RightFI.
            if (HasRightDevice)
            {
                RightDevice.DeviceName = GetInstrumentName(RightFI);

                RightDevice.SerialNumber = RightFI.SerialNumber;
                RightDevice.DeviceImage = GetImagePath(RightFI.VirtualHearingAid.HearingAidConfiguration, RightFI.Side);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a view model that represents the left instrument.
        /// </summary>
        public DeviceInfoViewModel LeftDevice
        {
            get
            {
                return _leftDevice;
            }

            set
            {
                SetProperty(ref _leftDevice, value, nameof(LeftDevice));
            }
        }

        /// <summary>
        /// Gets or sets a view model that represents the right instrument.
        /// </summary>
        public DeviceInfoViewModel RightDevice
        {
            get
            {
                return _rightDevice;
            }

            set
            {
                SetProperty(ref _rightDevice, value, nameof(RightDevice));
            }
        }
        #endregion

        #region Helper Members

        /// <summary>
        /// Builds the display name from the marketed configuration looked up by the instrument's
        /// key. For non-Kit devices the name is the marketed product name, a space, and a style.
        /// BTE configurations get the RIC style string, and other styles get the marketed style
        /// name for the instrument's fit depth. Opposite CROS devices then get another space and
        /// the combo-device placeholder. For example, an Opposite BTE device gives "&lt;product&gt;
        /// &lt;RIC text&gt; &lt;placeholder&gt;". Kit CROS devices throw all of this away and use
        /// the matching side's instrument display name.
        /// </summary>
        private string GetInstrumentName(IFittingInstrument fittingInstrument)
        {
            IMarketedHearingAidConfiguration firstPieceMarketedConfiguration = NGDataUtils.GetMarketedConfiguration(fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);
            // The fit depth is used only when the style name is looked up, that is, for non-Kit
            // devices whose style is not BTE.
            var fitDepth = fittingInstrument.VirtualHearingAid.GetFitDepth();

            StringBuilder sb = new StringBuilder();
            sb.Append(NGTranslationUtils.GetMarketedProductName(firstPieceMarketedConfiguration, fittingInstrument?.VirtualHearingAid));

            // The style is appended for every CROS type except Kit, including ordinary non-CROS
            // devices.
            if (firstPieceMarketedConfiguration.CrosDeviceType != CrosDeviceType.Kit)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, " {0}", firstPieceMarketedConfiguration.Style == Style.BTE
                ? UITranslator.GetString(ProFitStringKeys.StyleRIC)
                : NGTranslationUtils.GetMarketedStyleName(firstPieceMarketedConfiguration, fitDepth));
            }

            if (firstPieceMarketedConfiguration.CrosDeviceType == CrosDeviceType.Kit)
            {
                // For Kit the style branch above was skipped, so clearing drops only the product
                // name.
                sb.Clear();

                // Side.Left picks the left display name; any other side value picks the right one.
                sb.Append(fittingInstrument.Side == Side.Left ? LeftInstrumentInfo.DisplayName : RightInstrumentInfo.DisplayName);
            }
            else if (firstPieceMarketedConfiguration.CrosDeviceType == CrosDeviceType.Opposite)
            {
                // Only Opposite adds the placeholder; other non-Kit types end after the style.
                sb.AppendFormat(CultureInfo.InvariantCulture, " {0}", DeviceGuideTranslator.GetString(ProFitStringKeys.ComboSidePlaceholderComboDevice));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Uses the product image for this configuration and side, and falls back to the bundled
        /// placeholder when that lookup returns null.
        /// </summary>
        private BitmapImage GetImagePath(IHearingAidConfiguration hearingAidConfiguration, Side side)
        {
            return ProductImageUtils.GetUserControlDeviceImage(hearingAidConfiguration, side) ?? GetImagePath_NoImage();
        }

        private BitmapImage GetImagePath_NoImage()
        {
            // The pack URI points at an image resource in the ProFit.App assembly. A new
            // BitmapImage is created on each call.
            return new BitmapImage(new Uri("pack://application:,,,/ProFit.App;component/Reports/DeviceGuide/Images/NoImage.png"));
        }
        #endregion
    }
}
