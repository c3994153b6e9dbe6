/*
 * Runs the wrapped injected post-processing step after giving the update state this proxy's
 * injected parameter set provider. It does so only when the state has none, so a provider already
 * on the state is kept.
 */
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
	public class ProxyInjectedPostProcessingStep : ProxyFirmwareUpdateStep<IInjectedPostProcessingStep>
	{
		[NeedsDependency]
		private readonly IParameterSetValueProvider _parameterSetValueProvider;

		public ProxyInjectedPostProcessingStep(IInjectedPostProcessingStep injectedPostProcessingStep) : base(injectedPostProcessingStep)
		{

		}

		public override Task ExecuteStepAsync(IFirmwareUpdateState updateState)
		{
			if (updateState.ParameterSetValueProvider == null) updateState.ParameterSetValueProvider = _parameterSetValueProvider;
			return _wrappedStep.ExecuteStepAsync(updateState);
		}
	}
}
