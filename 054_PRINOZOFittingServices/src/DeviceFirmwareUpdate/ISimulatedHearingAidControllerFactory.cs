/*
 * Declares a factory that builds a simulated hearing aid controller from a configuration key and a
 * firmware configuration version, with a manufacturing variation package id that defaults to 0.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Fitting.HearingAid;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate
{
    public interface ISimulatedHearingAidControllerFactory
    {
        IHearingAidController CreateSimulatedHearingAidController(
            IHearingAidConfigurationKey hearingAidConfigurationKey, FirmwareConfigurationVersion firmwareConfigurationVersion,
            int manufacturingVariationPackageId = 0);
    }
}
