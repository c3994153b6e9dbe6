/*
 * Builds the collection of firmware update steps from an UpdateStepCreationContext.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IFirmwareUpdateStepProvider
    {
        IFirmwareUpdateStepCollection CreateFirmwareUpdateSteps(UpdateStepCreationContext context);
    }
}
