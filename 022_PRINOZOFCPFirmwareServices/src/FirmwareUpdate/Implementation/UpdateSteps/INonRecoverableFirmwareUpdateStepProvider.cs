/*
 * Adds no members to IFirmwareUpdateStepProvider, so it is only a distinct type for the same
 * contract.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface INonRecoverableFirmwareUpdateStepProvider : IFirmwareUpdateStepProvider
    {
    }
}
