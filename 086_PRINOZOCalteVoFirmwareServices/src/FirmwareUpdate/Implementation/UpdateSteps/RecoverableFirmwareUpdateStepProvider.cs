/*
 * Builds the ordered list of steps for a firmware update. Recovery-only steps are added only when
 * recovery is requested and a Lizard Brain image with an entry point exists. Bluetooth image steps
 * are added only for Bluetooth-capable protocols. The main image is reached through a delegate, so
 * one image source serves both the range-removal step and the final commit. Steps go in this
 * order: stop the device, back it up, load the optional images, write the boot address and commit
 * the main image, then rebuild the model, restore parameters, post-process, write history, clean
 * up and reboot.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class RecoverableFirmwareUpdateStepProvider : IRecoverableFirmwareUpdateStepProvider
    {
        private readonly IModelInputFactory _modelInputFactory;
        private readonly ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> _modelFactoryDiscovery;

        public RecoverableFirmwareUpdateStepProvider(IModelInputFactory modelInputFactory, ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> modelFactoryDiscovery = null)
        {
            _modelFactoryDiscovery = modelFactoryDiscovery;
            _modelInputFactory = modelInputFactory.ThrowIfNull(nameof(modelInputFactory));
        }

        public IFirmwareUpdateStepCollection CreateFirmwareUpdateSteps(UpdateStepCreationContext context)
        {
            // Both the context flag and a Lizard Brain entry point are needed; if either is
            // missing, every recovery-only step below is skipped and entryPoint stays null.
            var isFailureRecoverySupported = context.IsFailureRecoverySupported && context.LizardBrain?.Image?.EntryPoint != null;

            var steps = new FirmwareUpdateStepCollection
            {
                new StopDeviceProcessingStep()
            };

            Func<Task<IObjectFile>> getMainAppImageFunc;
            IBluetoothFirmwareImages images = null;
            // A Bluetooth-capable protocol requires the image provider to implement
            // IBluetoothFirmwareImageProvider, otherwise this cast throws InvalidCastException.
            // The images variable captured by later lambdas is only used under this same check, so
            // it is set whenever they run.
            if (context.FirmwareProtocol.IsBluetoothCapable())
            {
                images = ((IBluetoothFirmwareImageProvider)context.TargetFirmwareImageProvider).CreateBluetoothFirmwareImages(context.ProtocolDataPath,
                    context.GlobalFirmwareUpdateDataPath, context.TargetVersion);

                getMainAppImageFunc = () => images.GetImageAsync();
            }
            else
            {
                var firmwareImage = context.TargetFirmwareImageProvider.CreateFirmwareImage(context.ProtocolDataPath,
                    context.GlobalFirmwareUpdateDataPath, context.TargetVersion);

                getMainAppImageFunc = () => firmwareImage.GetImageAsync();
            }

            // The step gets the delegate rather than an image, so it shares the same main image
            // source as the final commit step.
            steps.AddIfConditionMet(new OverlappingRangeRemovingStep(getMainAppImageFunc), _ => isFailureRecoverySupported);

            // The backup is always added; it is only told whether recovery is supported.
            steps.Add(new DeviceBackupStep(context.MainImagePreserverationData, isFailureRecoverySupported));
            // The second argument is true only when a Lizard Brain exists and requires an ADC
            // threshold calculation.
            steps.AddIfConditionMet(new LizardBrainParameterSavingStep(context.SassiImagePreservationData, context.LizardBrain != null && context.LizardBrain.RequiresAdcThreshCalculation), _ => isFailureRecoverySupported);


            // The buffer managers are chosen per update state when a step runs, not when the list
            // is built.
            Func<IFirmwareUpdateState, IBufferManager> sourceBufferManagerFunc = state => state.SourceParameterAccess.BufferManager;
            Func<IFirmwareUpdateState, IBufferManager> lizardBrainBufferManagerFunc = state => state.LizardBrainParameterAccess.BufferManager;

            if (context.FirmwareProtocol.IsBluetoothCapable())
            {
                steps.Add(new ImageLoadingStep(() => images.GetBluetoothImageAsync(),
                    sourceBufferManagerFunc, FirmwareUpdateProgress.ApplyingUpdateSelectorAndBluetoothImage,
                    "Writing the new Bluetooth image to the inactive section."));
            }

            uint? entryPoint = null;
            if (isFailureRecoverySupported)
            {
                //ensure all prerequisites that need registered results are fulfilled
                context.StepDependencies.Add(context.LizardBrain);

                // Value cannot be null here, because isFailureRecoverySupported already required
                // EntryPoint to be non-null.
                entryPoint = context.LizardBrain.Image.EntryPoint.Value;

                // The Lizard Brain image is committed and its saved parameters restored before the
                // main image is written.
                steps.Add(new ImageLoadingStep(() => Task.FromResult(context.LizardBrain.Image),
                    sourceBufferManagerFunc, FirmwareUpdateProgress.ApplyingNewFirmware,
                    "Committing Lizard Brain application and parameter buffer segments to aid"));

                steps.Add(new LizardBrainParameterRestoringStep(context.SassiImagePreservationData));
            }

            if (context.FirmwareProtocol.IsBluetoothCapable())
            {
                steps.Add(new MultiImageLoadingStep(() => images.GetBluetoothActivationImagesAsync(),
                    sourceBufferManagerFunc, null,
                    "Activating the new Bluetooth image and deactivating the old."));
            }

            // This writes the Lizard Brain entry point before the main image commit; entryPoint is
            // non-null whenever this step is added.
            steps.AddIfConditionMet(new BootAddressWritingStep(entryPoint), _ => isFailureRecoverySupported);
            // When recovering from a failed update, the main image goes through the Lizard Brain
            // parameter access's buffer manager instead of the source one.
            steps.Add(new ImageLoadingStep(getMainAppImageFunc, context.IsRecoveryFromFailedUpdate
                    ? lizardBrainBufferManagerFunc
                    : sourceBufferManagerFunc, FirmwareUpdateProgress.ApplyingNewFirmware,
                "Committing new firmware to aid."));

            // This second boot address step, with no address, is not added to the list; it is only
            // handed to the parameter restoring step, and stays null without recovery.
            BootAddressWritingStep bootAddress = null;
            if (isFailureRecoverySupported)
                bootAddress = new BootAddressWritingStep(null);

            steps.AddIfConditionMet(new WirelessDiscoveryMdaUpdatingStep(false), _ => context.FirmwareProtocol.IsBluetoothCapable());

            // The one proxied model creation step is shared with the parameter restoring and
            // post-processing steps, and is added ahead of both.
            var modelCreation = new ProxyElectroAcousticModelCreatingStep(new ElectroAcousticModelCreatingStep(_modelInputFactory, context.TargetConfigurationVersion, _modelFactoryDiscovery));

            steps.Add(modelCreation);
            steps.Add(new TargetFirmwareParameterRestoringStep(isFailureRecoverySupported,
                context.PreserveOriginalParameterValues, modelCreation, bootAddress));

            // The post-processing path is looked up for the source-to-target version pair; a null
            // path adds no post-processing step.
            var postpocessPath = context.PostProcessorDataProvider.Load(context.ProtocolDataPath).GetCompatiblePath(context.SourceVersion, context.TargetVersion);
            if (postpocessPath != null)
                steps.Add(new PostProcessingStep(postpocessPath, modelCreation));

            steps.Add(new HistoryWritingStep());
            steps.Add(new CleanUpStep());

            steps.Add(new DeviceRebootStep(true));

            // BootAddressProvider is registered on every call, whether or not recovery is
            // supported.
            context.StepDependencies.Add(new BootAddressProvider());

            return steps;
        }
    }
}
