/*
 * Defines one firmware update step: an asynchronous action over the shared update state, a
 * nullable progress value, and a flag saying whether recovery may skip it.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IFirmwareUpdateStep
    {
        bool CanBeSkippedOnRecovery { get; }
        Task ExecuteStepAsync(IFirmwareUpdateState updateState);
        FirmwareUpdateProgress? Progress { get; }
    }
}
