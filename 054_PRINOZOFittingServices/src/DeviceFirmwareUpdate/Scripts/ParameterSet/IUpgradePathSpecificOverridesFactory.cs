/*
 * Declares a factory that picks the parameter overrides provider for an upgrade path. The choice
 * is keyed on the source and target marketed firmware versions, the metadata of both devices, the
 * source firmware configuration version, and whether the session is a PC fitting.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public interface IUpgradePathSpecificOverridesFactory
    {
        IFirmwareUpgradePathSpecificParameterOverrides GetParameterOverridesProviderForPath(
            MarketedFirmwareVersion sourceMarketedFirmwareVersion, MarketedFirmwareVersion targetMarketedFirmwareVersion,
            ILogicalParameterDefinitionAndInstantiation sourceDeviceMetadata, ILogicalParameterDefinitionAndInstantiation targetDeviceMetadata,
            FirmwareConfigurationVersion sourceFirmwareConfigurationVersion, bool isPcFittingSessionType
            );

    }
}
