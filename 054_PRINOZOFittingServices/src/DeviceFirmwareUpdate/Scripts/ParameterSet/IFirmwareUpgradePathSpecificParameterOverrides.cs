/*
 * Declares how one firmware upgrade path supplies parameter values. It gives required target
 * values derived from target factory settings, and path-specific overrides built from those
 * settings, the source device values, a preservation set and a simulated target controller.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.Fitting.HearingAid;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public interface IFirmwareUpgradePathSpecificParameterOverrides
    {
        DigitalInstrumentValues GetRequiredTargetDeviceParameterValues(DigitalInstrumentValues targetDeviceFactorySettingsValues);
        
        DigitalInstrumentValues GetPathSpecificParameterOverrides(
            DigitalInstrumentValues targetFactorySettingsDeviceValues,
            DigitalInstrumentValues sourceDeviceValues,
            ILogicalEntityPreservationSet preservationSet,
            IHearingAidController simulatedTargetHac
            );
    }
}
