using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using JetBrains.Annotations;
using static System.FormattableString;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
	/// <summary>
	///     A <see cref="IPostProcessingStep" /> that runs a virtual hearing aid simulation and uses the results of the
	///     simulation to configure the device as it would be by a fitting session.
	/// </summary>
	[PublicAPI]
	public class FittingPostProcessingStep : PostProcessingStepBase, IDisposable
	{
		private readonly ICategorizedLogger _logger;

		/// <summary>
		/// Kept so the DeviceBackupCreated subscription can be removed in Dispose.
		/// </summary>
		private readonly IFirmwareUpdater _firmwareUpdater;
		private readonly IVirtualHearingAidFactory _virtualHearingAidFactory;

		private readonly ParameterSerializerFactory _parameterSerializerFactory;

		private readonly IMarketedHearingAidConfiguration _targetHearingAidConfiguration;

		private readonly HearingAidControllerCreationData _hearingAidControllerCreationData;

		/// <summary>
		/// Set once by OnDeviceBackupCreated; ExecuteStepAsync depends on it, so the backup event
		/// must be raised before the step runs.
		/// </summary>
		private Task<(IVirtualHearingAid VirtualHearingAid, DigitalInstrumentValues ModeledValues)>
			_virtualHearingAidCreationTask;


		/// <summary>
		///     Initializes a new instance of the <see cref="FittingPostProcessingStep" /> class.
		/// </summary>
		/// <param name="processorDataPath">
		///     The processor path to use for looking up module calls to help configure the virtual hearing
		///     aid.
		/// </param>
		/// <param name="firmwareUpdater">The update process that this step is a part of.</param>
		/// <param name="virtualHearingAidFactory">The factory for creating virtual hearing aids.</param>
		/// <param name="parameterSerializerFactory">Factory for obtaining <see cref="ParameterSerializer" /> objects.</param>
		/// <param name="targetHearingAidConfiguration">The target hearing aid configuration.</param>
		/// <param name="hearingAidControllerCreationData">
		///     De-constructed <see cref="HearingAidController" />
		///     from the host application; used to determine file paths, create parameter set providers, etc.
		/// </param>
		/// <exception cref="ArgumentNullException">Thrown if any argument is <see langword="null" />.</exception>
		public FittingPostProcessingStep(
			ProcessorPath processorDataPath,
			IFirmwareUpdater firmwareUpdater,
			IVirtualHearingAidFactory virtualHearingAidFactory,
			ParameterSerializerFactory parameterSerializerFactory,
			IMarketedHearingAidConfiguration targetHearingAidConfiguration,
			HearingAidControllerCreationData hearingAidControllerCreationData) : base(processorDataPath)
		{
			_parameterSerializerFactory = parameterSerializerFactory;
			_targetHearingAidConfiguration = targetHearingAidConfiguration;
			_firmwareUpdater = firmwareUpdater.ThrowIfNull(nameof(firmwareUpdater));
			_virtualHearingAidFactory = virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
			_hearingAidControllerCreationData =
				hearingAidControllerCreationData.ThrowIfNull(nameof(hearingAidControllerCreationData));

			// Subscribing in the constructor ties the step to this updater until Dispose
			// unsubscribes; an undisposed step stays reachable from the updater.
			_firmwareUpdater.DeviceBackupCreated += OnDeviceBackupCreated;

			_logger =
				(_hearingAidControllerCreationData.Logger ?? Logger.Common()).BindCategory(
					typeof(FittingPostProcessingStep));
		}

		#region Overrides of PostProcessingStepBase

		/// <inheritdoc />
		public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
		{
			_logger.Info("Executing fitting post-processing operations.");

			// Without a backup there are no values to simulate from, so running the step is an
			// ordering error.
			if (_virtualHearingAidCreationTask == null)
			{
				throw new InvalidOperationException(
					"Step called before a device backup was created/restored. ");
			}

			var (virtualHearingAid, modeledValues) = await _virtualHearingAidCreationTask.ConfigureAwait(false);

			// Note: this method serves as a single point of entry to the virtual hearing aid configuration when
			// performing an update, so this method later may need to be smarter, and only write parameters
			// that the virtual hearing aid would have actually manipulated. In such a case, we could intercept
			// the writes that are produced from ApplyInitialParameterValueProvider.

			// At this point, the target LPL/memory model versions are already known by these helper functions via
			// the virtual hearing aid factory.
			var targetDeviceAccess = updateState.TargetParameterAccess;
			// Only parameters the target device exposes are kept, and memory blocks are excluded,
			// so the write below never addresses parameters the new firmware lacks.
			var fittingValues =
				virtualHearingAid
					.SerializationOrchestrator
					.Serialize()
					.ToDigitalValues()
					.Intersect(targetDeviceAccess.AvailableParametersExcludingMemoryBlocks);

			// Anchored values fill gaps only; a value produced by the simulation wins over the
			// modeled one for the same parameter.
			foreach (var modeledPair in modeledValues)
			{
				var parameter = modeledPair.Key;
				// We want to check "Contains" here, since all of the fitting values may change in number if the 
				// LPL version changes.
				if (targetDeviceAccess.Contains(parameter) && !fittingValues.ContainsKey(parameter))
				{
					fittingValues.Add(modeledPair);
				}
			}

			// Product configuration parameters are added last, after the simulated and modeled
			// values.
			fittingValues.AddRange(
				new DigitalInstrumentValues(
					_parameterSerializerFactory.GetMarketedHearingAidConfigurationV1Parameters(
						_targetHearingAidConfiguration)));

			// Generic way of writing to target device; do not use a protocol command (like) FCP Param Updater/HC for this.
			targetDeviceAccess.WriteValues(fittingValues, MirroredParameterOption.CommitToImmediate);
			// Writes are staged by WriteValues and reach the device only on this commit, so both
			// calls must stay paired and ordered.
			await targetDeviceAccess.CommitWritesAsync(verify: true).ConfigureAwait(false);
		}

		#endregion

		#region Implementation of IDisposable

		/// <inheritdoc cref="IDisposable" />
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}


		/// <inheritdoc cref="Dispose()" />
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing a Task does not cancel it; the virtual hearing aid it produced is not
				// disposed here.
				if (_virtualHearingAidCreationTask?.IsCompleted == true)
				{
					_virtualHearingAidCreationTask.Dispose();
				}

				// Unsubscribing here matches the subscription in the constructor.
				_firmwareUpdater.DeviceBackupCreated -= OnDeviceBackupCreated;
			}
		}

		#endregion

		private void OnDeviceBackupCreated(
			object sender,
			DeviceBackupCreatedEventArgs e)
		{
			// A second backup would start a second simulation and replace the task
			// ExecuteStepAsync awaits, so repeat events are rejected.
			if (_virtualHearingAidCreationTask != null)
			{
				throw new InvalidOperationException(
					Invariant(
						$"{nameof(FirmwareUpdater.DeviceBackupCreated)} event raised more than once. This could trigger the target VHA to be created multiple times."));
			}

			// Backup and version are checked only when present; preset indices must always be
			// non-empty.
			e.Backup?.ThrowIfNullOrEmpty(nameof(e));
			e.PresetIndices.ThrowIfNullOrEmpty(nameof(e));
			e.TargetFirmwareConfigurationVersion?.ThrowIfNull(nameof(e));

			_logger.Info("Device backup created, starting target virtual hearing aid creation.");

			// The simulation starts now and runs in the background; exceptions surface only when
			// ExecuteStepAsync awaits the task.
			_virtualHearingAidCreationTask =
				CreateVirtualHearingAidAsync(
					e.PresetIndices,
					e.Backup,
					e.TargetFirmwareConfigurationVersion,
					e.TargetLogicalParameterInterfaceVersion);
		}


		private async Task<(IVirtualHearingAid VirtualHearingAid, DigitalInstrumentValues ModeledValues)>
			CreateVirtualHearingAidAsync(
				IReadOnlyList<int> presetIndices,
				DigitalInstrumentValues deviceBackup,
				FirmwareConfigurationVersion targetFirmwareConfigurationVersion,
				ILogicalParameterInterfaceVersion targetLogicalParameterInterfaceVersion)
		{
			var parameterSetProvider = _hearingAidControllerCreationData.DataAccess.GetRepositoryOrThrowIfMissing<IParameterSetProvider>();

			// The anchored changes are computed from the target parameter sets, with the backup
			// standing in for the device's current values.
			var initialParameterValueChanges =
				await GetAnchoredTargetParameterValueChangesAsync(
						presetIndices,
						(IHearingAidConfiguration) _targetHearingAidConfiguration,
						new ParameterSetValueProvider(
							_targetHearingAidConfiguration,
							parameterSetProvider),
						new DeviceBackupParameterValueSource(deviceBackup),
						targetFirmwareConfigurationVersion)
					.ConfigureAwait(false);

			// Copied before backup values are merged in, so the modeled values below cover only
			// anchored parameters.
			var anchoredValues = initialParameterValueChanges.Clone();


			// Backup values fill only parameters the anchoring did not set; anchored values take
			// precedence. For example, if both hold a gain parameter, the anchored value is kept.
			foreach (var backupPair in deviceBackup)
			{
				if (!initialParameterValueChanges.ContainsKey(backupPair.Key))
				{
					initialParameterValueChanges.Add(backupPair);
				}
			}

			// Providers are combined in listed order: simulation-specified values, then parameter
			// sets, then the common fallback.
			var initialValueProvider = new CompositeInitialParameterValueProvider(
				new SimulationSpecifiedValueInitialParameterValueProvider(initialParameterValueChanges),
				new ParameterSetManagerInitialParameterValueProvider(parameterSetProvider),
				SimulationValuesNotInFactorySettingProvider.Common);

			var configuration =
				_hearingAidControllerCreationData
					.FirmwareControl
					.GetComponent<IDigitalParameterAccessAndConfiguration>()
					.Configuration;

			// Built for the target firmware configuration version so quantization matches the
			// updated device, not the running one.
			var memoryModelAndParameterAccess =
				ParameterPropertyAndQuantizationAccessFactory
					.CreateForQuantizableParametersSsi(
						targetFirmwareConfigurationVersion,
						configuration.FirmwareMetadataProvider,
						_virtualHearingAidFactory.CommonDataPath);

			var virtualHearingAid =
				_virtualHearingAidFactory.CreateVirtualHearingAid(
					_targetHearingAidConfiguration.ToHearingAidConfigurationKey(),
					targetFirmwareConfigurationVersion,
					targetLogicalParameterInterfaceVersion,
					initialValueProvider,
					memoryModelAndParameterAccess,
					_hearingAidControllerCreationData.PatientData,
					_hearingAidControllerCreationData.TargetPreferences);

			// Modeled values of anchored values, in electrical units
			var modeledValues =
				anchoredValues.ToModeledValues(virtualHearingAid.ElectroAcousticModel)
					.ToDigitalValues();

			return (virtualHearingAid, modeledValues);
		}
	}
}
