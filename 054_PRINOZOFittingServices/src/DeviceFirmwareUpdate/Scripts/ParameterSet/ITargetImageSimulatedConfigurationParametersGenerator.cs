/*
 * Declares how target image parameters are produced for a simulated update. Factory settings
 * values come from a target configuration, electroacoustic model and firmware configuration
 * version, with a manufacturing variation id defaulting to 0, and a virtual hearing aid is
 * serialized together with given target parameters.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    public interface ITargetImageSimulatedConfigurationParametersGenerator
    {
        DigitalInstrumentValues SerializeSimulatedTargetImageHearingAid(IVirtualHearingAid virtualHearingAid, DigitalInstrumentValues targetImageParameters);
        
        DigitalInstrumentValues GetFactorySettingsDigitalInstrumentValues(IHearingAidConfiguration targetHearingAidConfiguration, IElectroAcousticModel targetElectroAcousticModel, FirmwareConfigurationVersion targetFirmwareConfiguration, int manufacturingVariationId = 0);
    }
}
