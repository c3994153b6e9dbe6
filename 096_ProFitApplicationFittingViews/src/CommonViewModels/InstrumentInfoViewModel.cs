/*
 * Builds display data for a side button entry describing one hearing instrument: name, serial
 * number, firmware, product image, side, receiver cable size, CROS status and whether a power-off
 * gesture is supported. Two static factories fill it, one from a live fitting instrument and one
 * from saved session data. Both return a blank entry when no virtual hearing aid is available.
 * Naming goes through the product-family-and-style helpers, which fall back to a tier-agnostic
 * product line name for CROS transmitters. Apart from IsReport, the properties are plain
 * auto-properties that raise no change notifications.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.SideButtonControl;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.ProductSelection;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using PFSide = ProFit.Framework.Components.FittingSide;
using PFUtil = ProFit.Application.FittingLogicCore.FittingDataManager;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    public class InstrumentInfoViewModel : PropertyChangedViewModel, ISideButtonDeviceInformationViewModel
    {
        public string DisplayName { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public ImageSource InstrumentImage { get; set; }
        public PFSide Side { get; set; }
        public int? RicCableSize { get; set; }
        public bool IsCros { get; set; }
        public bool SupportsPowerOffUserControlFunction { get; set; }
        /// <summary>
        /// Backs IsReport, the only property here whose changes are announced, through SetProperty.
        /// </summary>
        private bool _isReport;

        /// <summary>
        /// This bool value determines whether the serial number and firmware info should be displayed
        /// in the UI. For cases where these values are empty strings, which loosely means that manufacturing may
        /// have not set these fields yet, we skip displaying this info in the sidebuttons.
        /// </summary>
        public bool ShowSerialNumberAndFirmware
        {
            get
            {
                // Both values must contain non-whitespace text. For example, a serial number with
                // an empty firmware version hides both.
                return !string.IsNullOrWhiteSpace(SerialNumber) && !string.IsNullOrWhiteSpace(FirmwareVersion);
            }
        }

        public InstrumentInfoViewModel()
        {

        }

        public string FormattedFirmwareVersion
        {
            get
            {
                var firmwareDisplayString = string.Empty;

                // This uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so a whitespace-only
                // version is still formatted even though ShowSerialNumberAndFirmware would hide
                // it.
                if (!string.IsNullOrEmpty(FirmwareVersion))
                {
                    firmwareDisplayString = string.Format(
                       CultureInfo.CurrentCulture,
                       UITranslator.GetString(ProFitStringKeys.SideButtonView_SideButton_VersionInfo_FirmwareVersion_Format),
                       FirmwareVersion);
                }

                return firmwareDisplayString;
            }
        }        

        public static InstrumentInfoViewModel GetInstrumentInfo(IFittingInstrument fi, PFSide side, bool useSecondaryNaming = false)
        {
            // Without a virtual hearing aid the entry is blank, and IsCros and
            // SupportsPowerOffUserControlFunction keep their default false.
            if (fi.VirtualHearingAid == null)
            {
                return new InstrumentInfoViewModel
                {
                    DisplayName = string.Empty,
                    SerialNumber = string.Empty,
                    FirmwareVersion = string.Empty,
                    InstrumentImage = null,
                    Side = side,
                    RicCableSize = null
                };
            }

            // Both naming helpers give empty text for a null hearing aid and the product line name
            // for a CROS transmitter. Otherwise they return the marketed product name and the
            // style name for the fit depth, joined by one space. Firmware text is filled only for
            // live or cloud sources. The image uses the instrument's own side rather than the side
            // argument. RicCableSize is null when there is no receiver change-side manager.
            return new InstrumentInfoViewModel
            {
                DisplayName = useSecondaryNaming ? GetProductFamilyAndStyleWithSpecialNamingRequirements(fi.VirtualHearingAid, fi.MarketedHearingAidController.MarketedHearingAidConfigurationKey) : GetProductFamilyAndStyle(fi.VirtualHearingAid, fi.MarketedHearingAidController.MarketedHearingAidConfigurationKey),
                SerialNumber = fi.SerialNumber,
                FirmwareVersion = GetFirmwareVersion(fi),
                InstrumentImage = ProductImageUtils.GetStandardDeviceImage(fi.VirtualHearingAid.HearingAidConfiguration.HearingAidConfigurationId, fi.Side, fi.VirtualHearingAid.HearingAidConfiguration.HardwareParameterSetStyle),
                RicCableSize = fi.ReceiverChangeSideManager?.RicCableSize,
                Side = side,
                IsCros = fi.CrosDeviceType != CrosDeviceType.None,
                SupportsPowerOffUserControlFunction = GetSupportsPowerOffUserControlFunction(fi.VirtualHearingAid)
            };
        }

        public static InstrumentInfoViewModel GetInstrumentInfo(ISavedSessionHearingAidData savedSessionHearingAidData, PFSide side, bool useSecondaryNaming = false)
        {
            // A missing marketed controller gives null here and leads to the blank entry below.
            var vha = savedSessionHearingAidData.MarketedHearingAidController?.HearingAidController.VirtualHearingAid;
            if (vha == null)
            {
                return new InstrumentInfoViewModel
                {
                    DisplayName = string.Empty,
                    SerialNumber = string.Empty,
                    FirmwareVersion = string.Empty,
                    RicCableSize = null,
                    InstrumentImage = null,
                    Side = side
                };
            }

            // Saved sessions always get an empty serial number, so ShowSerialNumberAndFirmware is
            // false for these entries. Binaural is mapped to Right before conversion, so a
            // binaural entry shows the right-side image. CROS status comes from the hearing aid
            // configuration rather than from an instrument.
            return new InstrumentInfoViewModel
            {
                DisplayName = useSecondaryNaming ? GetProductFamilyAndStyleWithSpecialNamingRequirements(vha, savedSessionHearingAidData.MarketedHearingAidController.MarketedHearingAidConfigurationKey) : GetProductFamilyAndStyle(vha, savedSessionHearingAidData.MarketedHearingAidController.MarketedHearingAidConfigurationKey),
                SerialNumber = string.Empty,
                FirmwareVersion = savedSessionHearingAidData.FirmwareVersion.GetDisplayString(true),
                InstrumentImage = ProductImageUtils.GetStandardDeviceImage(vha.HearingAidConfiguration.HearingAidConfigurationId, (side == PFSide.Binaural ? PFSide.Right : side).ToPrinozo(), vha.HearingAidConfiguration.HardwareParameterSetStyle),

                Side = side,
                IsCros = vha.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.None,
                RicCableSize = savedSessionHearingAidData.RicCableSize,
                SupportsPowerOffUserControlFunction = GetSupportsPowerOffUserControlFunction(vha)
            };
        }

        private static string GetProductFamilyAndStyle(IVirtualHearingAid vha, IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
        {
            if (vha == null)
            {
                return string.Empty;
            }

            IMarketedHearingAidConfiguration marketedHearingAidConfiguration = marketedHearingAidConfigurationKey.GetMarketedConfiguration();
            // CROS transmitters are named by product line only, without a style name.
            if (vha.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.CrosTransmitter)
            {
                return PFUtil.GetTierAgnosticProductLineNameForCrosTransmitter(marketedHearingAidConfiguration);
            }

            // Invariant formatting keeps the joining independent of the current culture. A product
            // name P and style name S give "P S".
            return FormattableString.Invariant($"{marketedHearingAidConfiguration.GetMarketedProductName(vha)} {marketedHearingAidConfiguration.GetMarketedStyleName(vha.GetFitDepth())}");        
        }

        private static string GetProductFamilyAndStyleWithSpecialNamingRequirements(IVirtualHearingAid vha, IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey)
        {
            if (vha == null)
            {
                return string.Empty;
            }

            IMarketedHearingAidConfiguration marketedHearingAidConfiguration = marketedHearingAidConfigurationKey.GetMarketedConfiguration();
            if (vha.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.CrosTransmitter)
            {
                return PFUtil.GetTierAgnosticProductLineNameForCrosTransmitter(marketedHearingAidConfiguration);
            }

            return FormattableString.Invariant($"{marketedHearingAidConfiguration.GetMarketedProductName(vha)} {marketedHearingAidConfiguration.GetMarketedStyleName(vha.GetFitDepth())}");            
        }

        private static string GetFirmwareVersion(IFittingInstrument fi)
        {
            // Uses GetDisplayString(true) just as the saved-session overload does, so both paths
            // format firmware the same way.
            return fi.Source.IsLiveOrCloud() ? fi.CommServices.CommunicationsManager.GetDeviceModel(fi.Side).FirmwareVersion.GetDisplayString(true) : string.Empty;
        }

        private static bool GetSupportsPowerOffUserControlFunction(IVirtualHearingAid vha)
        {
            var userControlsFeature = vha?.GetComponent<IUserControlsFeature>();

            // True when any gesture's function supports power-off. Comparing with true turns a
            // missing feature or a null result into false.
            return userControlsFeature?.Gestures.Any(gesture => gesture.Value.Supports(UserControlFunctionType.PowerOff)) == true;
        }

        public bool IsReport
        {
            get => _isReport;
            set => SetProperty(ref _isReport, value);
        }
    }
}
