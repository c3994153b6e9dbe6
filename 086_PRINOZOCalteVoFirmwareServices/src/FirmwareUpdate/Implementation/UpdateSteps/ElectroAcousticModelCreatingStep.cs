/*
 * Creates the target electro-acoustic model once and caches it for later steps to read through
 * GetTargetElectroAcousticModelAsync. The configuration id comes from the backup service's
 * recovery path, and the preset indices come from the update state. The fields marked
 * NeedsDependency are never assigned by the constructor, so they must be filled in before
 * ExecuteStepAsync runs.
 */
namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
	using Common.ComponentFramework;
	using Common.Definition.FirmwareStructures;
	using Common.EAModel;
	using Common.Extensions.System;
	using Common.Logging;
	using FCP.FirmwareServices.FirmwareUpdate;
	using FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
	using CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
	using System.Threading.Tasks;

	public class ElectroAcousticModelCreatingStep : FirmwareUpdateStepBase, IElectroAcousticModelCreatingStep
	{
		private readonly TeldeLia.EAModel.Inputs.Factory.IModelInputFactory _modelInputFactory;
		private readonly FirmwareConfigurationVersion _targetConfigurationVersion;
		private readonly ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> _modelFactoryDiscovery;

		[NeedsDependency]
		private readonly ICategorizedLogger _logger;
		[NeedsDependency]
		private readonly Common.ComponentFramework.Data.ICommonDataPath _commonDataPath;
		[NeedsDependency]
		private readonly IDeviceBackupService _backupService;

		/// <summary>
		/// This stays null until ExecuteStepAsync first runs and is never replaced afterwards.
		/// </summary>
		private IElectroAcousticModel _targetElectroAcousticModel;

		public ElectroAcousticModelCreatingStep(
			TeldeLia.EAModel.Inputs.Factory.IModelInputFactory modelInputFactory,
			FirmwareConfigurationVersion targetConfigurationVersion,
			ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> modelFactoryDiscovery = null)
		{
			_modelFactoryDiscovery = modelFactoryDiscovery;
			_modelInputFactory = modelInputFactory.ThrowIfNull(nameof(modelInputFactory));
			_targetConfigurationVersion = targetConfigurationVersion.ThrowIfNull(nameof(targetConfigurationVersion));
		}

		/// <summary>
		/// The constructor never assigns this get-only property, so it is always false.
		/// </summary>
		public override bool CanBeSkippedOnRecovery { get; }

		public override Task ExecuteStepAsync(IFirmwareUpdateState updateState)
		{
			// Running the step again reuses the cached model instead of rebuilding it.
			if (_targetElectroAcousticModel == null)
			{
				_logger.Debug("Creating new ElectroAcousticModel for target.");
				// The hearing aid configuration id is taken from the backup service's recovery
				// path target marketed version, not from the update state.
				var recoveryCorrectionAlgorithm = _backupService.GetRecoveryPath().TargetMarketedVersion;
				var modelInputCollection = _modelInputFactory.CreateModelInputs(
					recoveryCorrectionAlgorithm.MarketedHearingAidConfiguration.HearingAidConfigurationId,
					_targetConfigurationVersion,
					updateState.AvailablePresetIndices);
				_targetElectroAcousticModel = new ElectroAcousticModel(
					 _targetConfigurationVersion,
					 _commonDataPath,
					 modelInputCollection,
					 _logger.ParentLogger,
					 _modelFactoryDiscovery);
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Called before ExecuteStepAsync, this returns a completed task whose result is null.
		/// </summary>
		public Task<IElectroAcousticModel> GetTargetElectroAcousticModelAsync()
		{
			return Task.FromResult(_targetElectroAcousticModel);
		}
	}
}
