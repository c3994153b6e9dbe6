/*
 * Holds the target-side values handed to post-processing: parameter access, electro-acoustic
 * model, firmware and configuration versions, and parameter set values. Every setter is private
 * and is assigned only in the constructor, so an instance cannot change after it is built.
 */
namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
	using Common.EAModel;
	using Common.Extensions.System;
	using FCP.FirmwareServices.FirmwareUpdate;
	using FCP.Parameters.Interfaces;
	using Common.Definition.FirmwareStructures;

	public class FirmwareUpdatePostProcessingState : IFirmwareUpdatePostProcessingState
	{
		public IDigitalParameterAccess TargetDigitalParameterAccess { get; private set; }

		public IElectroAcousticModel TargetElectroAcousticModel { get; private set; }

		public FirmwareVersion TargetFirmwareVersion { get; private set; }

		public FirmwareConfigurationVersion TargetFirmwareConfigurationVersion { get; private set; }

		public IParameterSetValueProvider TargetParameterSetValueProvider { get; private set; }

		public FirmwareUpdatePostProcessingState(
			IDigitalParameterAccess digitalParameterAccess,
			IElectroAcousticModel electroAcousticModel,
			FirmwareVersion targetFirmwareVersion,
			FirmwareConfigurationVersion firmwareConfigurationVersion,
			IParameterSetValueProvider parameterValueProvider)
		{
			// Each argument goes through ThrowIfNull with its own parameter name before it is
			// stored, in the same order as the constructor parameters.
			TargetDigitalParameterAccess = digitalParameterAccess.ThrowIfNull(nameof(digitalParameterAccess));
			TargetElectroAcousticModel = electroAcousticModel.ThrowIfNull(nameof(electroAcousticModel));
			TargetFirmwareVersion = targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));
			TargetFirmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
			TargetParameterSetValueProvider = parameterValueProvider.ThrowIfNull(nameof(parameterValueProvider));
		}
	}
}
