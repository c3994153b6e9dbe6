/*
 * Builds the ordered collection of steps for a firmware update that goes through a lizard brain.
 * It stops the device, backs it up and saves the lizard brain parameters. Then it writes and
 * activates the lizard brain and recovery Bluetooth images through the source parameter access,
 * reboots, and reconnects on the recovery address. Next it writes the target images through the
 * lizard brain parameter access, and may write a wedge image after a second reboot. One
 * electro-acoustic model step instance is shared by the parameter restoring and post-processing
 * steps, so they all use the same model.
 */
namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
	using Common.ComponentFramework;
	using Common.ComponentFramework.Utils;
	using Common.EAModel;
	using Common.Extensions.System;
	using Common.Parameters.MemoryModel;
	using FCP.FirmwareServices.FirmwareUpdate;
	using FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
	using FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
	using FCP.Parameters.BufferManagement;
	using FCP.Protocols.SSI.Wired;
	using System;
	using System.Collections.Generic;

	public class DualRadioRecoverableFirmwareUpdateStepProvider : IRecoverableFirmwareUpdateStepProvider
	{
		private readonly TeldeLia.EAModel.Inputs.Factory.IModelInputFactory _modelInputFactory;
		/// <summary>
		/// This may be null; it is passed as given into each ElectroAcousticModelCreatingStep this
		/// provider builds.
		/// </summary>
		private readonly ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> _modelFactoryDiscovery;

		public DualRadioRecoverableFirmwareUpdateStepProvider(
			TeldeLia.EAModel.Inputs.Factory.IModelInputFactory modelInputFactory,
			ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> modelFactoryDiscovery = null)
		{
			_modelFactoryDiscovery = modelFactoryDiscovery;
			_modelInputFactory = modelInputFactory.ThrowIfNull(nameof(modelInputFactory));
		}

		public IFirmwareUpdateStepCollection CreateFirmwareUpdateSteps(UpdateStepCreationContext context)
		{
			// Steps sit in the collection in the order they are added, so the order of the Add
			// calls below is the update sequence.
			var result = new FirmwareUpdateStepCollection
			{
				// ---------- Preserve device state ----------
				new StopDeviceProcessingStep(updateProgress: FirmwareUpdateProgress.StopDevice),
				new DeviceBackupStep(context.MainImagePreserverationData, context.IsFailureRecoverySupported),
				new LizardBrainParameterSavingStep(context.SassiImagePreservationData),
			};

			// These selectors read the buffer manager from the update state only when a step runs,
			// so each step uses whatever parameter access the state holds at that point rather
			// than one captured now.
			Func<IFirmwareUpdateState, IBufferManager> sourceBufferManager = state => state.SourceParameterAccess.BufferManager;
			Func<IFirmwareUpdateState, IBufferManager> lizardBrainBufferManager = state => state.LizardBrainParameterAccess.BufferManager;
			Func<IFirmwareUpdateState, IBufferManager> targetBufferManager = state => state.TargetParameterAccess.BufferManager;

			// ---------- Activate lizard brain ----------
			var lizardBrainBluetoothImages = context.LizardBrainFirmwareImageProvider.CreateBluetoothFirmwareImages(context.ProtocolDataPath, context.GlobalFirmwareUpdateDataPath, context.SourceVersion);

			// The image providers are created once up front, but each lambda defers fetching its
			// image until the step runs.
			result.Add(new ImageLoadingStep(
				() => lizardBrainBluetoothImages.GetImageAsync(),
				sourceBufferManager,
				FirmwareUpdateProgress.FinalFlashUpdate,
				"Committing lizard brain code and parameter buffer segments to aid."));

			result.Add(new ImageLoadingStep(
				() => lizardBrainBluetoothImages.GetRecoveryBluetoothImageAsync(),
				sourceBufferManager,
				FirmwareUpdateProgress.RecoveryBluetoothFlashUpdate,
				"Committing lizard brain recovery Bluetooth buffer segments to aid."));

			// This uses the same SassiImagePreservationData as the LizardBrainParameterSavingStep
			// above. It runs only after both lizard brain image writes.
			result.Add(new LizardBrainParameterRestoringStep(context.SassiImagePreservationData));

			// Passing a null progress means this activation step reports no progress stage of its
			// own.
			result.Add(new MultiImageLoadingStep(
				() => lizardBrainBluetoothImages.GetRecoveryBluetoothActivationImagesAsync(),
				sourceBufferManager,
				progress: null, stepDescription: "Activating the recovery Bluetooth image. Deactivating the main Bluetooth image."));

			result.Add(new ImageLoadingStep(
				() => lizardBrainBluetoothImages.GetApplicationActivationImageAsync(),
				sourceBufferManager,
				progress: null, stepDescription: "Activating the lizard brain."));

			// After the reboot the device is reached on its recovery address, and processing has
			// to be stopped again because the restart resumed it.
			result.Add(new DeviceRebootStep(false));
			result.Add(new DeviceReconnectingStep(useRecoveryAddress: true));
			result.Add(new StopDeviceProcessingStep());

			// The cast throws InvalidCastException if the target provider does not implement
			// IBluetoothFirmwareImageProvider.
			var targetImages = ((IBluetoothFirmwareImageProvider)context.TargetFirmwareImageProvider).CreateBluetoothFirmwareImages(context.ProtocolDataPath, context.GlobalFirmwareUpdateDataPath, context.TargetVersion);

			// NFMI image is only written when the protocol supports such a radio.
			if (context.FirmwareProtocol.HasNearFieldMagneticInductionRadio())
			{
				// This write goes through the lizard brain buffer manager, like the target
				// images that follow.
				result.Add(new ImageLoadingStep(
					 () => targetImages.GetNearFieldMagneticInductionImageAsync(),
					 lizardBrainBufferManager,
					 FirmwareUpdateProgress.RecoveryBluetoothFlashUpdate,
					 "Writing the Near-Field Magnetic Induction (NFMI) application and parameters."));
			}

			// ---------- Programs new firmware ----------
			result.Add(new ImageLoadingStep(
				() => targetImages.GetImageAsync(),
				lizardBrainBufferManager,
				FirmwareUpdateProgress.FinalFlashUpdate,
				"Committing new firmware and parameters to aid."));

			result.Add(new ImageLoadingStep(
				() => targetImages.GetBluetoothImageAsync(),
				lizardBrainBufferManager,
				FirmwareUpdateProgress.RecoveryBluetoothFlashUpdate,
				"Writing the Bluetooth main application image to the inactive section."));

			// This step is not added to the collection itself; it is only handed to
			// TargetFirmwareParameterRestoringStep below.
			var activationStep = new MultiImageLoadingStep(
				async () =>
				{
					// The Bluetooth activation images come first and the application activation
					// image is appended last. For example, two Bluetooth images yield a list of
					// three, with the application image third.
					var bluetoothActivationImages = await targetImages.GetBluetoothActivationImagesAsync().ConfigureAwait(continueOnCapturedContext: false);
					var applicationActivationImage = await targetImages.GetApplicationActivationImageAsync().ConfigureAwait(continueOnCapturedContext: false);
					// The capacity is preset to the exact final count of Bluetooth images plus
					// one.
					var images = new List<IObjectFile>(bluetoothActivationImages.Count + 1);
					images.AddRange(bluetoothActivationImages);
					images.Add(applicationActivationImage);
					return images;
				},
				lizardBrainBufferManager,
				progress: null, stepDescription: "Activating the Bluetooth and main application images and deactivating the recovery image.");

			// Like activationStep, this step is only given to the restoring step and never added
			// directly.
			var parameterOverwritingStep = new ImageLoadingStep(
				() => targetImages.GetOverwriteableApplicationParametersImageAsync(),
				lizardBrainBufferManager,
				progress: null, stepDescription: "Writing NP5 parameters in lizard brain area.");

			// ---------- Compute EA Model ----------
			var electroAcousticModelCreatingStep = new ProxyElectroAcousticModelCreatingStep(new
				ElectroAcousticModelCreatingStep(_modelInputFactory, context.TargetConfigurationVersion, _modelFactoryDiscovery));

			// The proxy wraps the model step, and the same instance is passed to the restoring,
			// post-processing and injected post-processing steps.
			result.Add(electroAcousticModelCreatingStep);

			result.Add(new TargetFirmwareParameterRestoringStep(context.IsFailureRecoverySupported,
																										context.PreserveOriginalParameterValues,
				 electroAcousticModelCreatingStep,
				 activationStep,
				 parameterOverwritingStep));

			// The wedge image is written only after rebooting without the recovery address. It
			// goes through the target buffer manager instead of the lizard brain one.
			if (targetImages.ContainsRsl10LpDspWedgeImage())
			{
				result.Add(new DeviceRebootStep(false));
				result.Add(new DeviceReconnectingStep(useRecoveryAddress: false));
				result.Add(new StopDeviceProcessingStep());

				result.Add(new ImageLoadingStep(
					() => targetImages.GetRsl10LpDspWedgeImage(),
					targetBufferManager,
					FirmwareUpdateProgress.RecoveryBluetoothFlashUpdate,
					"Writing the RSL10 LPDSP Wedge image."));
			}

			// ---------- Clean up and Reboot ----------
			var processor = context.PostProcessorDataProvider
				.Load(context.ProtocolDataPath, null)
				.GetCompatiblePath(context.SourceVersion, context.TargetVersion);

			// When the loaded post-processor data has no path compatible with the source and
			// target versions, processor is null and no PostProcessingStep is added.
			if (processor != null)
			{
				result.Add(new PostProcessingStep(processor, electroAcousticModelCreatingStep));
			}

			// The injected post-processing step also receives the shared model step, wrapped in a
			// proxy before being added.
			IInjectedPostProcessingStep injectedPostProcessingStep = new InjectedPostProcessingStep(electroAcousticModelCreatingStep);

			result.Add(new ProxyInjectedPostProcessingStep(injectedPostProcessingStep));
			result.Add(new HistoryWritingStep());
			result.Add(new CleanUpStep());
			result.Add(new DeviceRebootStep(true));
			// The target images' conditions are registered as step dependencies on the shared
			// creation context, not on the returned collection.
			context.StepDependencies.Add(targetImages.ImageConditions);

			return result;
		}
	}
}
