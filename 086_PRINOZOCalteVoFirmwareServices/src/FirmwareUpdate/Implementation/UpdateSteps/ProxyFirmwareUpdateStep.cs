/*
 * Stands in for another firmware update step and forwards its progress, its recovery-skip flag and
 * its execution to the step held at the time of the call. Because every member reads the field on
 * each access, swapping the step changes both the reported values and the work that runs.
 */
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
	public class ProxyFirmwareUpdateStep<T> : FirmwareUpdateStepBase, IProxyFirmwareUpdateStep<T>
		where T : class, IFirmwareUpdateStep
	{
		[SubMembersNeedDependencies]
		protected T _wrappedStep;

		public override FirmwareUpdateProgress? Progress => _wrappedStep.Progress;

		public ProxyFirmwareUpdateStep(T wrappedStep)
		{
			_wrappedStep = wrappedStep.ThrowIfNull(nameof(wrappedStep));
		}

		public override bool CanBeSkippedOnRecovery => _wrappedStep.CanBeSkippedOnRecovery;

		public override Task ExecuteStepAsync(IFirmwareUpdateState updateState)
		{
			return _wrappedStep.ExecuteStepAsync(updateState);
		}

		/// <summary>
		/// Later calls go to the replacement; a null replacement throws and keeps the current step.
		/// </summary>
		public void ReplaceActiveStep(T replacementStep)
		{
			_wrappedStep = replacementStep.ThrowIfNull(nameof(replacementStep));
		}
	}
}
