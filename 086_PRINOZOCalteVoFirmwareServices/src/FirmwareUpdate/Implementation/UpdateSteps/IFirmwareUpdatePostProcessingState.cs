/*
 * Exposes the target side of a firmware update as read-only properties: the firmware and
 * configuration versions, the digital parameter access, the parameter set values and the
 * electro-acoustic model.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IFirmwareUpdatePostProcessingState
    {
        IDigitalParameterAccess TargetDigitalParameterAccess { get; }
        IElectroAcousticModel TargetElectroAcousticModel { get; }
        FirmwareVersion TargetFirmwareVersion { get; }
        FirmwareConfigurationVersion TargetFirmwareConfigurationVersion { get; }
        IParameterSetValueProvider TargetParameterSetValueProvider { get; }
    }
}
