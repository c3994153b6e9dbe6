/*
 * Presents a live device model as discovery data. Every property reads the model on access, so
 * values follow the model and nothing is cached. DiscoveryStatus reduces the model's state to one
 * status, and CanStartFitting builds on it. Optional parts of the model (parameter accessor,
 * fitting configuration, virtual hearing aid) are read with null-conditional access and fixed
 * fallbacks.
 */
namespace ProFit.Framework.Communications.DiscoveryData
{
    using PRINOZO.Common.ComponentFramework.Data;
    using ProFit.Framework.Communications.Interfaces;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using ProFit.Framework.Utils;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using PRINOZO.VirtualFitting.Features.AcousticOptions;
    using PRINOZO.VirtualFitting.Features.Indicators;
    using PRINOZO.FCP.Programmers.Connection.SecurityManager;
    using ProFit.Framework.Communications.CatalogOverride;

    public class FittingAidDiscoveryData : IAidDiscoveryData
    {
        private readonly IDeviceModel _deviceModel;

        public FittingAidDiscoveryData(IDeviceModel deviceModel)
        {
            // A null model is rejected here, which is why the properties dereference _deviceModel
            // without checks.
            _deviceModel = deviceModel.ThrowIfNull(nameof(deviceModel));
        }

        /// <summary>
        /// Checks run in priority order and the first match wins. A legacy product reports Legacy
        /// even while initializing or failed, and a failed initialization reports Unsupported
        /// before the catalog is consulted.
        /// </summary>
        public AidDiscoveryStatus DiscoveryStatus
        {
            get
            {
                if (_deviceModel.IsLegacyInspireProduct)
                {
                    return AidDiscoveryStatus.Legacy;
                }

                if (_deviceModel.HearingAidInitializationState == HearingAidInitializationState.InProgress)
                {
                    return AidDiscoveryStatus.Initializing;
                }

                if (_deviceModel.HearingAidInitializationState.IsFailed())
                {
                    return AidDiscoveryStatus.Unsupported;
                }

                // The catalog check receives this object and reads its other properties. It runs
                // only once initialization is neither in progress nor failed.
                if (!CatalogService.IsDiscoveryInfoCompatibleWithCatalog(this))
                {
                    return AidDiscoveryStatus.Unrecognized;
                }

                return AidDiscoveryStatus.Supported;
            }
        }

        /// <summary>
        /// The configuration component and its live identity are dereferenced without null checks,
        /// as in SerialNumber.
        /// </summary>
        public IProgrammableDevice ProgrammableDevice => _deviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity.ProgrammableDevice;
        public IMarketedHearingAidConfiguration MarketedHearingAidConfiguration => _deviceModel.MarketedHearingAidConfiguration;
        public FirmwareConfigurationVersion FirmwareConfiguration => _deviceModel.FirmwareConfigurationVersion;
        public FirmwareVersion FirmwareVersion => _deviceModel.FirmwareVersion;
        public IProductUpdatePath FirmwareUpgradeInfo => _deviceModel.FirmwareUpgradeInfo;
        public DeviceAddress DeviceConnectionAddress => _deviceModel.DeviceConnectionManager.DeviceConnection.DeviceAddress;
        public IWirelessIdentity WirelessIdentity => _deviceModel.WirelessIdentity;
        public IWirelessIdentity PairedAidWirelessIdentity => _deviceModel.FittingConfiguration?.WirelessConfiguration.PairedAidIdentity;
        
        public string SerialNumber => _deviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity.SerialNumber;
        public string PatientName => _deviceModel.VirtualHearingAid?.GetComponent<IPatientInformationFeature>().PatientName;
        public FittingFormulaName FittingFormula => _deviceModel.FittingConfiguration?.FittingFormula.Position;
        /// <summary>
        /// Falls back to Right when there is no parameter accessor. AidSide comes from the aid's
        /// parameters, while ConnectionSide is the model's own side.
        /// </summary>
        public Side AidSide => _deviceModel.ParameterAccessor?.HearingAidSide ?? Side.Right;
        public Side ConnectionSide => _deviceModel.Side;

        public bool AllowedToBeReadByAnyZenrovioInspire => _deviceModel.FittingConfiguration?.AllowedToBeReadByAnyZenrovioInspire ?? false;
        /// <summary>
        /// True only when the status is Supported and a hearing aid controller exists. Each read
        /// reevaluates the whole DiscoveryStatus chain.
        /// </summary>
        public bool CanStartFitting => DiscoveryStatus == AidDiscoveryStatus.Supported ? _deviceModel.MarketedHearingAidController?.HearingAidController != null : false;
        public bool IsResetSettingsInProgress => _deviceModel.ParameterAccessor?.IsResetSettingsInProgress ?? false;
        public bool IsFirmwareUpdateInProgress => _deviceModel.FirmwareUpgradeInProgress;
        /// <summary>
        /// Unlike the other flags, this one defaults to true when the parameter accessor is
        /// missing.
        /// </summary>
        public bool IsBrandedBySuite => _deviceModel.ParameterAccessor?.IsBrandedBySuite ?? true;
        public bool IsDemoUnit => _deviceModel.ParameterAccessor?.IsDemoUnit ?? false;
        public bool IsScifAllowed => _deviceModel.FittingConfiguration?.IsScifAllowed == true;
        public bool IsInTestMode => _deviceModel.FittingConfiguration?.InUserTestMode ?? false;
        public bool IsChangedByBestFitPro => _deviceModel.FittingConfiguration?.IsChangedByBestFitPro ?? false;
        public bool IsReceiverChangeInProgress => _deviceModel.FittingConfiguration?.ReceiverChangeInProgress ?? false;
        /// <summary>
        /// Null when the virtual hearing aid or its fit depth is missing. The component returned by
        /// GetComponent is not null-checked.
        /// </summary>
        public FitDepth FitDepth =>  _deviceModel.VirtualHearingAid?.GetComponent<IAcousticOptionsFeature>().FitDepth?.Position;


        public bool IsLegacyInspireProduct => _deviceModel.IsLegacyInspireProduct;

        public IBleDeviceIdentity BleDeviceIdentity { get; }
        public FittingProgress FittingProgress => _deviceModel.FittingConfiguration?.FittingProgress ?? FittingProgress.None;
    }
}
