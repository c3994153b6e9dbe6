/*
 * Writes the resolved target configuration's identity into the manufacturer data area: its hearing
 * aid configuration id, catalog id and master marketing line id, all read from the marketed
 * firmware version given at construction. The source values, preservation set and simulated
 * controller are not consulted.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public class ManufacturerDataAreaProductUpgradeParameterOverrides : IFirmwareUpgradePathSpecificParameterOverrides
    {
        private readonly MarketedFirmwareVersion _targetMarketedFirmwareVersion;

        public ManufacturerDataAreaProductUpgradeParameterOverrides(MarketedFirmwareVersion targetMarketedFirmwareVersion)
        {
            _targetMarketedFirmwareVersion = targetMarketedFirmwareVersion.ThrowIfNull(nameof(targetMarketedFirmwareVersion));
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetPathSpecificParameterOverrides(
            DigitalInstrumentValues targetFactorySettingsDeviceValues,
            DigitalInstrumentValues sourceDeviceValues,
            ILogicalEntityPreservationSet preservationSet,
            IHearingAidController simulatedTargetHac
        )
        {
            // A new value set is built on each call from the stored configuration, not from the
            // device's factory settings; the factory constructs this class around a version
            // rebuilt with the resolved target configuration, so these ids name that
            // configuration.
            return new DigitalInstrumentValues
            {
                [TeldeLia.Parameters.ManufacturerDataArea.Mda.HearingAidConfigurationId] = _targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.HearingAidConfigurationId,
                [TeldeLia.Parameters.ManufacturerDataArea.Mda.CatalogId] = _targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.CatalogId,
                [TeldeLia.Parameters.ManufacturerDataArea.Mda.MasterMarketingLineId] = _targetMarketedFirmwareVersion.MarketedHearingAidConfiguration.MasterMarketingLineId
            };
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetRequiredTargetDeviceParameterValues(DigitalInstrumentValues targetDeviceFactorySettingsValues)
        {
            // No target device values are required for this path, so null is returned instead of a
            // value set.
            return null;
        }
    }
}
