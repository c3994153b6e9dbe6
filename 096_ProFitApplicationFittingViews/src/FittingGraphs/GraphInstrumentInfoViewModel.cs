/*
 * Builds the device-information strings shown for one hearing instrument on the fitting graph and
 * serialises them to JSON. The constructor reads the instrument's marketed configuration and fills
 * each string property once, through private Add helpers that each set one or two properties;
 * InstrumentFeatures then yields the non-empty ones in a fixed display order. The public static
 * AddFeaturesForProductSimulationScreen reuses the same helpers on a view model built with a null
 * instrument, so the feature strings can be produced from a configuration alone.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingViews.SideButtonControl;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using static ProFit.Framework.Components.UITranslator;
using static ProFit.Application.FittingLogicCore.Extensions.RicReceiverTypeExtensions;
using Newtonsoft.Json;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// With opt-in serialisation only members marked JsonProperty are written, so
    /// InstrumentFeatures and the side-button flags at the end are left out of the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class GraphInstrumentInfoViewModel : PropertyChangedViewModel, ISideButtonDeviceInformationViewModel
    {
        #region Public Properties
        [JsonProperty("DisplayName")]
        public string DisplayName { get; set; }

        [JsonProperty("Style")]
        public string Style { get; private set; }

        [JsonProperty("Matrix")]
        public string Matrix { get; private set; }

        [JsonProperty("VolumeControl")]
        public string VolumeControl { get; private set; }

        [JsonProperty("Circuit")]
        public string Circuit { get; private set; }

        [JsonProperty("Microphone")]
        public string Microphone { get; private set; }

        [JsonProperty("CableSize")]
        public string CableSize { get; private set; }

        [JsonProperty("CableType")]
        public string CableType { get; private set; }

        [JsonProperty("ProductProfile")]
        public string ProductProfile { get; private set; }

        [JsonProperty("CatalogName")]
        public string CatalogName { get; private set; }

        [JsonProperty("ZenrovioProductName")]
        public string ZenrovioProductName { get; private set; }

        /// <summary>
        /// Computed on each read rather than stored; with no instrument the null-conditional yields
        /// false, so a null instrument counts as simulated.
        /// </summary>
        [JsonProperty("IsSimulated")]
        public bool IsSimulated => !(FittingInstrument?.Source.IsLiveOrCloud() ?? false);

        [JsonProperty]
        public string FormattedFirmwareVersion { get; set; }

        [JsonProperty]
        public string SerialNumber { get; set; }
        #endregion

        #region Private Properties
        private IFittingInstrument FittingInstrument { get; }

        #endregion
        public GraphInstrumentInfoViewModel(IFittingInstrument instrument)
        {
            FittingInstrument = instrument;

            // Every property stays null when there is no instrument or no virtual hearing aid; the
            // static feature helper depends on this early return to get an empty view model.
            if (FittingInstrument?.VirtualHearingAid is null) { return; }

            //Product Profile, Matrix, Circuit
            IMarketedHearingAidConfiguration marketedHearingAidConfig = NGDataUtils.GetMarketedConfiguration(FittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);

            DisplayName = NGTranslationUtils.GetMarketedProductName(marketedHearingAidConfig, FittingInstrument.VirtualHearingAid);

            if (FittingInstrument.CrosDeviceType == CrosDeviceType.CrosTransmitter)
            {
                // CROS transmitters replace the marketed name with the tier-agnostic product line
                // name.
                DisplayName = FittingDataManager.GetTierAgnosticProductLineNameForCrosTransmitter(marketedHearingAidConfig);
            }

            // Must run before AddTechToolboxAdditionalInfo, and DisplayName must already be final,
            // because that helper compares the alternate product name against DisplayName.
            AddFeaturesForProductSimulationScreen(this, marketedHearingAidConfig, FittingInstrument?.VirtualHearingAid?.GetFitDepth());

            //Receiver And Cable Types
            AddCableSize();
            AddCableType();

            //Serial Number
            AddSerialNumber();

            //Firmware
            GetFirmwareVersion();

            AddTechToolboxAdditionalInfo(marketedHearingAidConfig);

        }

        private static void AddFeaturesForProductSimulationScreen(GraphInstrumentInfoViewModel viewModel, IMarketedHearingAidConfiguration marketConfig, FitDepth fitDepth)
        {
            viewModel.AddStyleAndMatrix(marketConfig, fitDepth);
            viewModel.AddVolumeControl(marketConfig);
            viewModel.AddTelephoneOrCoil(marketConfig);
            viewModel.AddDirectional(marketConfig);
        }

        /// <summary>
        /// Fills a throwaway view model with only the style, matrix, volume control, circuit and
        /// microphone strings, then returns them in that order. Style and Matrix are always added;
        /// the other three are skipped when null or empty, so the list holds two to five entries.
        /// </summary>
        public static List<string> AddFeaturesForProductSimulationScreen(IMarketedHearingAidConfiguration marketConfig, FitDepth fitDepth)
        {
            var featureStrings = new List<string>();

            var viewModel = new GraphInstrumentInfoViewModel(null);
            AddFeaturesForProductSimulationScreen(viewModel, marketConfig, fitDepth);
            featureStrings.Add(viewModel.Style);
            featureStrings.Add(viewModel.Matrix);
            if (!string.IsNullOrEmpty(viewModel.VolumeControl)) { featureStrings.Add(viewModel.VolumeControl); }
            if (!string.IsNullOrEmpty(viewModel.Circuit)) { featureStrings.Add(viewModel.Circuit); }
            if (!string.IsNullOrEmpty(viewModel.Microphone)) { featureStrings.Add(viewModel.Microphone); }

            return featureStrings;
        }

        #region private CP functions

        private void AddCableSize()
        {
            if (FittingInstrument.ReceiverChangeSideManager.RicCableSize == null) { return; }
            // The translation key is built from the cable size value; when that key has no
            // translation, CableSize stays null and is omitted from InstrumentFeatures.
            string cableSizeTranslated = GetString($"HearingAidInformation_ReceiverCableSize_{FittingInstrument.ReceiverChangeSideManager.RicCableSize}");
            if (!string.IsNullOrEmpty(cableSizeTranslated))
            {
                string cableSizeString = GetString("HearingAidInformation_ReceiverCableSize") ?? string.Empty; /*(There should always be a value here)*/
                // The general cable-size string is used as a format template with the translated
                // size inserted as argument {0}.
                CableSize = string.Format(CultureInfo.CurrentCulture, cableSizeString, cableSizeTranslated);
            }
        }

        private void AddCableType()
        {
            // Both branches assign CableType, so a non-RIC instrument or an unmatched cable type
            // leaves it null.
            if (FittingInstrument.ReceiverChangeSideManager.IsARic)
            {
                RicCableType cabletype = FittingInstrument.ReceiverChangeSideManager.AdjustmentReceiverType.GetCableType();
                //Overwrite any length from the cable screen to the appropriate cable type
                CableType = cabletype switch
                {
                    RicCableType.Mini => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingAidInformation_ReceiverCableType_Mini),
                    RicCableType.Standard => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingAidInformation_ReceiverCableType_Standard),
                    _ => null,
                };
            }
            else
            {
                CableType = null;
            }
        }

        private void AddStyleAndMatrix(IMarketedHearingAidConfiguration marketedHearingAidConfig, FitDepth fitDepth)
        {
            Style = NGTranslationUtils.GetMarketedStyleName(marketedHearingAidConfig, fitDepth);

            // Universal105 shells use their own power-level template; every other shell joins the
            // partition label and the power level with one space, so Matrix is never null for a
            // non-null configuration.
            Matrix = marketedHearingAidConfig.ShellCode == ShellCode.Universal105
                ? string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Matrix_WristTalker_PowerLevel), marketedHearingAidConfig.MatrixPowerLevel)
                : string.Format(CultureInfo.CurrentCulture, "{0} {1}", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Matrix_Option_Partition), marketedHearingAidConfig.MatrixPowerLevel);
        }

        private void AddVolumeControl(IMarketedHearingAidConfiguration config)
        {
            // The checks run in priority order: hybrid control first, then a volume switch with a
            // digital rotary control (both labels joined with " + "), then a volume switch alone,
            // then a rotary control with any other switch type. If none match, VolumeControl is
            // left unset.
            if (config.CircuitConfiguration.SwitchType == SwitchType.HybridVolumeControl)
            {
                VolumeControl = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_VolumeControl_HybridVolumeControl);
            }
            else if (config.CircuitConfiguration.SwitchType == SwitchType.Volume &&
                config.CircuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.DigitalRotary)
            {
                VolumeControl = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_VolumeControl_RotaryVolumeControl)
                              + " + " +
                              UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_VolumeControl_ModeSwitch);
            }
            else if (config.CircuitConfiguration.SwitchType == SwitchType.Volume)
            {
                VolumeControl = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_VolumeControl_ModeSwitch);
            }
            else if (config.CircuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.DigitalRotary)
            {
                VolumeControl = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_VolumeControl_RotaryVolumeControl);
            }
        }

        private void AddTelephoneOrCoil(IMarketedHearingAidConfiguration config)
        {
            // A telecoil takes precedence, so an instrument with both a telecoil and GMR shows
            // only the telephone label; with neither, Circuit stays null.
            if (config.CircuitConfiguration.HasTelecoil)
            {
                Circuit = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_Circuit_Telephone);
            }
            else if (config.CircuitConfiguration.HasGmr)
            {
                Circuit = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_Circuit_Coil);
            }
        }

        private void AddDirectional(IMarketedHearingAidConfiguration config)
        {
            if (config.CircuitConfiguration.IsDirectional)
            {
                Microphone = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceInformation_Microphone_Directional);
            }
        }

        private void AddSerialNumber()
        {
            string serialNumber = FittingInstrument.SerialNumber;
            // A null or empty serial number leaves SerialNumber unset, which also suppresses the
            // serial line in InstrumentFeatures.
            if (!string.IsNullOrEmpty(serialNumber))
            {
                SerialNumber = serialNumber;
            }
        }

        /// <summary>
        /// A lazy iterator, so the strings and the app setting are read again on each enumeration.
        /// Style and Matrix are yielded without an emptiness check; the remaining entries appear
        /// only when non-empty.
        /// </summary>
        public IEnumerable<string> InstrumentFeatures
        {
            get
            {
                yield return Style;
                yield return Matrix;

                if (!string.IsNullOrEmpty(CableSize)) { yield return CableSize; }
                if (!string.IsNullOrEmpty(CableType)) { yield return CableType; }
                if (!string.IsNullOrEmpty(VolumeControl)) { yield return VolumeControl; }
                if (!string.IsNullOrEmpty(Circuit)) { yield return Circuit; }
                if (!string.IsNullOrEmpty(Microphone)) { yield return Microphone; }
                if (!string.IsNullOrEmpty(SerialNumber))
                {
                    // Rendered as the translated serial number label, a colon and the number; for
                    // a serial "A1" this gives "<label>: A1".
                    var serial = string.Format(CultureInfo.CurrentCulture, "{0}: {1}", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SerialNumber_Text), SerialNumber);
                    yield return serial;
                }

                // ProductProfile and CatalogName are filled only if this setting was on at
                // construction, so they are yielded without a check and may be null if the setting
                // changed afterwards.
                if (AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault())
                {
                    yield return "----- TECH TOOLBOX -----";
                    yield return ProductProfile;
                    yield return CatalogName;
                    if (!string.IsNullOrEmpty(ZenrovioProductName)) { yield return ZenrovioProductName; }
                }
            }
        }

        private void AddTechToolboxAdditionalInfo(IMarketedHearingAidConfiguration marketConfig)
        {
            if (AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault())
            {
                // For example, a profile "P" with tier "T" gives "P T", and catalog name "C" with
                // id 7 gives "C (7)".
                ProductProfile = marketConfig.ProductProfile  + " " + marketConfig.Tier;
                CatalogName = marketConfig.CatalogName  + " (" + marketConfig.CatalogId + ")";

                var zenrovioNames = NGTranslationUtils.GetMarketedProductAndSeriesNamesAsZenrovioUsa(marketConfig.ToMarketedHearingAidConfigurationKey());
                // The alternate product name is shown only when it differs from the display name,
                // which keeps the toolbox section free of duplicates.
                if (zenrovioNames.productName != DisplayName)
                {
                    ZenrovioProductName = "ZenrovioName:  " + zenrovioNames.productName;
                }
            }
        }

        private void GetFirmwareVersion()
        {
            // Passing false selects one display form of the version string; a missing version
            // gives null and no firmware line.
            string firmwareVersion = FittingInstrument.FirmwareVersion?.GetDisplayString(false);
            var instrumentSource = FittingInstrument.Source;

            // The version is only formatted for live or cloud instruments and loaded sessions; for
            // other sources FormattedFirmwareVersion stays null.
            if (!string.IsNullOrEmpty(firmwareVersion) &&
                (instrumentSource.IsLiveOrCloud() || instrumentSource.IsLoadedSession()))
            {
                FormattedFirmwareVersion = string.Format(CultureInfo.CurrentCulture, "{0}: {1}", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NSP_HearingAidInformation_Firmware), firmwareVersion);
            }

        }
        #endregion

        #region ISideButtonDeviceInformationViewModel Members

        /// <summary>
        /// These interface members are fixed to false here, so a side-button consumer gets neither
        /// the serial and firmware display nor report mode from this view model.
        /// </summary>
        public bool ShowSerialNumberAndFirmware => false;
        public bool IsReport => false;

        #endregion
    }
}
