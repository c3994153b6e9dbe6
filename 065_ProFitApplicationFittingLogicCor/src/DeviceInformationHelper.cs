/*
 * Builds the one-line text shown for a discovered hearing aid. It joins the device name, power
 * level, serial number and firmware with three spaces, adding the catalog name in brackets when
 * the ReadAllBrands app setting is true. Labels and formats come from UITranslator. A missing
 * configuration blanks the name, power-level and catalog parts, and a missing firmware version
 * shows "?.??".
 */
using System;
using System.Globalization;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFitStringEnums;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore
{
    public static class DeviceInformationHelper
    {
        /// <summary>
        /// The serial number is passed through unchecked. Only the configuration and firmware have
        /// null handling.
        /// </summary>
        public static string GetDeviceInformation(IAidDiscoveryData connectionData)
        {
            // Configuration may be null for the device name, matrix and catalog parts; an unknown
            // configuration shows no device name.
            var deviceName = connectionData.MarketedHearingAidConfiguration == null
                ? string.Empty
                : GetDeviceName(connectionData.MarketedHearingAidConfiguration, connectionData.IsDemoUnit, connectionData.IsScifAllowed);
            var matrix = GetDeviceMatrixInformation(connectionData);
            var serialNumber = GetDeviceSerialNumberInformation(connectionData.SerialNumber);
            var firmware = GetDeviceFirmwareInformation(connectionData.FirmwareVersion);
            var catalogName = connectionData.MarketedHearingAidConfiguration?.CatalogName ?? string.Empty;

            return GetDeviceInformation(deviceName, matrix, serialNumber, firmware, catalogName);
        }

        /// <summary>
        /// The simplified flag selects the display form of the version. Device summaries pass false
        /// to show the full form.
        /// </summary>
        public static string GetFirmwareVersionInformation(FirmwareVersion firmwareVersion, bool simplified = true)
        {
            var firmwareLabel = UITranslator.GetString(ProFitStringKeys.COP_Common_Firmware_Label);
            return FormattableString.Invariant($"{firmwareLabel} {firmwareVersion.GetDisplayString(simplified)}");
        }

        /// <summary>
        /// A CROS transmitter is named by its tier-agnostic product line inside the beltpack format
        /// and skips the marketed-name lookup. A CROS receiver wraps the marketed name in the
        /// hearing-aid name format. Every other device gets the marketed name as it is.
        /// </summary>
        public static string GetDeviceName(IMarketedHearingAidConfiguration hearingAidConfiguration, bool isDemoUnit, bool isScifAllowed)
        {
            if (hearingAidConfiguration.CrosDeviceType == CrosDeviceType.Transmitter)
            {
                var cosTransmitterFormat = UITranslator.GetString(ProFitStringKeys.IDS_ProFit_LiveDevice_BeltpackName_Format);
                var tierAgnosticProductLineName = FittingDataManager.GetTierAgnosticProductLineNameForCrosTransmitter(hearingAidConfiguration);
                return string.Format(CultureInfo.CurrentCulture, cosTransmitterFormat, tierAgnosticProductLineName);
            }

            var marketedProductName = NGTranslationUtils.GetMarketedProductName(hearingAidConfiguration, isDemoUnit, isScifAllowed);
            if (hearingAidConfiguration.CrosDeviceType == CrosDeviceType.Receiver)
            {
                var crosReceiverFormat = UITranslator.GetString(ProFitStringKeys.IDS_ProFit_LiveDevice_HAName_Format);
                marketedProductName = string.Format(CultureInfo.CurrentCulture, crosReceiverFormat, marketedProductName);
            }

            return marketedProductName;
        }

        /// <summary>
        /// Legacy Inspire products and missing configurations show no power level. An ITCH shell
        /// fills the translated master-volume format with the matrix power level. All other shells
        /// show the power-level label, a space and the level.
        /// </summary>
        private static string GetDeviceMatrixInformation(IAidDiscoveryData connectionData)
        {
            if (connectionData.IsLegacyInspireProduct || connectionData.MarketedHearingAidConfiguration == null)
            {
                return string.Empty;
            }

            return connectionData.MarketedHearingAidConfiguration.ShellCode != ShellCode.ITCH
                ? string.Format(CultureInfo.CurrentCulture, "{0} {1}", UITranslator.GetString(ProFitStringKeys.COP_LiveDevice_PowerLevel), connectionData.MarketedHearingAidConfiguration.MatrixPowerLevel)
                : string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.IDS_LOFT_MasterVolLevel), connectionData.MarketedHearingAidConfiguration.MatrixPowerLevel);
        }

        private static string GetDeviceSerialNumberInformation(string serialNumber)
        {
            var serialNumberLabel = UITranslator.GetString(ProFitStringKeys.COP_Common_Serialnumber_Label);
            return FormattableString.Invariant($"{serialNumberLabel} {serialNumber}");
        }

        private static string GetDeviceFirmwareInformation(FirmwareVersion firmwareVersion)
        {
            if (firmwareVersion == null)
            {
                return FormattableString.Invariant($"{UITranslator.GetString(ProFitStringKeys.COP_Common_Firmware_Label)} ?.??");
            }

            return GetFirmwareVersionInformation(firmwareVersion, simplified: false);
        }

        /// <summary>
        /// The setting is compared with == true, so only a true value adds the bracketed catalog
        /// name.
        /// </summary>
        private static string GetDeviceInformation(string deviceName, string matrix, string serialNumber, string firmware, string catalogName)
        {
            return AppConfigSettings.GetAppSettingBool("ReadAllBrands") == true
                ? FormattableString.Invariant($"{deviceName}   {matrix}   {serialNumber}   {firmware}   [{catalogName}]")
                : FormattableString.Invariant($"{deviceName}   {matrix}   {serialNumber}   {firmware}");
        }
    }
}
