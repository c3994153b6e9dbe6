/*
 * Supplies, asynchronously, the electro-acoustic model creating step that a firmware update run
 * places into its proxy step.
 */
using System.Threading.Tasks;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
    public interface IElectroAcousticModelCreatingStepFactory
    {
        Task<IElectroAcousticModelCreatingStep> GetModelCreatingStepAsync();
    }
}
