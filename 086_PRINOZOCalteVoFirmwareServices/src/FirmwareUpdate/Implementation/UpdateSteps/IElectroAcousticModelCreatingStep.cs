/*
 * Adds to an update step an asynchronous getter for the target electro-acoustic model.
 */
using System.Threading.Tasks;
using PRINOZO.Common.EAModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IElectroAcousticModelCreatingStep : IFirmwareUpdateStep
    {
        Task<IElectroAcousticModel> GetTargetElectroAcousticModelAsync();
    }
}
