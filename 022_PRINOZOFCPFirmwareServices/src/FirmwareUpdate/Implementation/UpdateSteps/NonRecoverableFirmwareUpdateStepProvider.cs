/*
 * Builds the ordered step list for a firmware update with no recovery path. The steps are: stop
 * device processing, then for Bluetooth-capable protocols write the Bluetooth image and activate
 * it, then write the main firmware, then for Bluetooth-capable protocols update the wireless
 * discovery MDA, and finally reboot. Every image step writes through the source parameter access's
 * buffer manager. The image objects are created here, but their data is only loaded when each step
 * executes.
 */
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Protocols.SSI.Wired;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Defines a firmware update that is not recoverable.
    /// </summary>
    public class NonRecoverableFirmwareUpdateStepProvider : INonRecoverableFirmwareUpdateStepProvider
    {
        /// <summary>
        /// Creates the firmware update steps.
        /// </summary>
        /// <param name="context">Context used to create step provider.</param>
        /// <returns>A collection of steps to perform in order.</returns>
        public IFirmwareUpdateStepCollection CreateFirmwareUpdateSteps(UpdateStepCreationContext context)
        {
            FirmwareUpdateStepCollection steps = new FirmwareUpdateStepCollection
            {
                new StopDeviceProcessingStep(null, null, null, false)
            };

            // Reading BufferManager from the state at call time binds each write to whatever
            // source access the state holds at that point.
            Func<IFirmwareUpdateState, IBufferManager> bufferManagerProvider = (state) => state.SourceParameterAccess.BufferManager;

            bool isBluetoothCapable = context.FirmwareProtocol.IsBluetoothCapable();

            IFirmwareImage targetImage;
            if (isBluetoothCapable)
            {
                // The cast assumes a Bluetooth-capable protocol comes with a provider implementing
                // IBluetoothFirmwareImageProvider. Any other provider makes the cast throw
                // InvalidCastException.
                var images = ((IBluetoothFirmwareImageProvider)context.TargetFirmwareImageProvider).CreateBluetoothFirmwareImages(context.ProtocolDataPath, context.GlobalFirmwareUpdateDataPath, context.TargetVersion);

                steps.Add(new ImageLoadingStep(
                    () => images.GetBluetoothImageAsync(),
                    bufferManagerProvider,
                    FirmwareUpdateProgress.UpdatingRadioFirmware,
                    "Writing the new Bluetooth image to the inactive section."));

                // With a null progress, the activation step reports no progress stage of its own.
                steps.Add(new MultiImageLoadingStep(
                    () => images.GetBluetoothActivationImagesAsync(),
                    bufferManagerProvider,
                    progress: null,
                    "Activating the new Bluetooth image and deactivating the old."));

                // The Bluetooth image set also serves as the main firmware image, so the
                // GetImageAsync call below reads from it.
                targetImage = images;
            }
            else
            {
                targetImage = context.TargetFirmwareImageProvider.CreateFirmwareImage(context.ProtocolDataPath, context.GlobalFirmwareUpdateDataPath, context.TargetVersion);
            }

            steps.Add(new ImageLoadingStep(
                () => targetImage.GetImageAsync(),
                bufferManagerProvider,
                FirmwareUpdateProgress.UpdatingFirmware,
                "Committing new firmware to aid."));

            // The MDA update is added only when the Bluetooth steps were added, after the main
            // firmware is written.
            if (isBluetoothCapable)
            {
                steps.Add(new WirelessDiscoveryMdaUpdatingStep(true));
            }

            // The reboot is added last, after every write step.
            steps.Add(new DeviceRebootStep(true, null));

            return steps;
        }
    }
}
