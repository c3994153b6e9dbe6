/*
 * Exposes the wrapped step's electro-acoustic model through the proxy, so the request goes to
 * whichever step is currently active after ReplaceActiveStep.
 */
using System.Threading.Tasks;

using PRINOZO.Common.EAModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
	public class ProxyElectroAcousticModelCreatingStep : ProxyFirmwareUpdateStep<IElectroAcousticModelCreatingStep>, IElectroAcousticModelCreatingStep
	{
		public ProxyElectroAcousticModelCreatingStep(IElectroAcousticModelCreatingStep wrappedStep) : base(wrappedStep)
		{
		}

		public Task<IElectroAcousticModel> GetTargetElectroAcousticModelAsync() => _wrappedStep.GetTargetElectroAcousticModelAsync();
	}
}
