/*
 * Marks a firmware update step provider as recoverable; it adds no members to its base.
 */
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IRecoverableFirmwareUpdateStepProvider : IFirmwareUpdateStepProvider
    {
    }
}
