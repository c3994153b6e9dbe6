/*
 * Builds the ordered list of steps for a two-phase update of a device with a Bluetooth radio. The
 * list stops processing and, only if the protocol reports an NFMI radio, adds an NFMI image. It
 * then writes the main image and a recovery Bluetooth image through the source buffer manager,
 * activates the recovery image, reboots and reconnects at the recovery address. After that it
 * stops processing again, writes and activates the main Bluetooth image through the target buffer
 * manager, and ends with a reboot that disposes the connection. Nothing runs here; the steps run
 * later, in list order.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps {
    public class DualRadioNonRecoverableFirmwareUpdateStepProvider : INonRecoverableFirmwareUpdateStepProvider {
        public IFirmwareUpdateStepCollection CreateFirmwareUpdateSteps(UpdateStepCreationContext context) {
            var updateSteps = new FirmwareUpdateStepCollection {
                new StopDeviceProcessingStep()
            };

            // The cast throws InvalidCastException when the target image provider does not
            // implement IBluetoothFirmwareImageProvider, and the images themselves are fetched
            // only later, by each step's delegate.
            var images = ((IBluetoothFirmwareImageProvider)context.TargetFirmwareImageProvider).CreateBluetoothFirmwareImages(
                context.ProtocolDataPath,
                context.GlobalFirmwareUpdateDataPath,
                context.TargetVersion);

            // The buffer managers are picked through delegates so that the parameter access is
            // read from the update state when a step runs. This means the access does not have to
            // exist yet when the list is built.
            Func<IFirmwareUpdateState, IBufferManager> sourceBufferManager = (state) => state.SourceParameterAccess.BufferManager;
            Func<IFirmwareUpdateState, IBufferManager> targetBufferManager = (state) => state.TargetParameterAccess.BufferManager;

            // Write base image
            if (context.FirmwareProtocol.HasNearFieldMagneticInductionRadio()) {
                // Write NFMI image if the device has an NFMI radio
                updateSteps.Add(new ImageLoadingStep(() => images.GetNearFieldMagneticInductionImageAsync(),
                    sourceBufferManager,
                    FirmwareUpdateProgress.UpdatingRadioFirmware,
                    "Writing the Near-Field Magnetic Induction (NFMI) application and parameters."));
            }

            updateSteps.Add(new ImageLoadingStep(() => images.GetImageAsync(),
                sourceBufferManager,
                FirmwareUpdateProgress.UpdatingFirmware,
                "Committing new firmware and parameters to aid."));

            // Write Active+Recovery radio image to inactive bank
            updateSteps.Add(new ImageLoadingStep(() => images.GetRecoveryBluetoothImageAsync(),
                sourceBufferManager,
                FirmwareUpdateProgress.UpdatingRadioFirmware,
                "Writing the recovery Bluetooth image to the inactive section."));

            // Activate the radio image Active+Recovery image which will deactivate the application image
            updateSteps.Add(new MultiImageLoadingStep(() => images.GetRecoveryBluetoothActivationImagesAsync(),
                sourceBufferManager,
                null,
                "Activating the recovery Bluetooth image and deactivating the application image."));

            // The false flag keeps the connection and waits for power-up. The true flag on the
            // reconnecting step makes it look for the device at RecoveryDeviceAddress rather than
            // MainDeviceAddress.
            updateSteps.Add(new DeviceRebootStep(false));
            updateSteps.Add(new DeviceReconnectingStep(true));

            // Need to stop device processing again
            updateSteps.Add(new StopDeviceProcessingStep());

            // Write Active image to inactive bank
            updateSteps.Add(new ImageLoadingStep(() => images.GetBluetoothImageAsync(),
                targetBufferManager,
                FirmwareUpdateProgress.UpdatingRadioFirmware,
                "Writing the Bluetooth main application image to the inactive section."));

            // Activate the Active image, which will deactivate the recovery image
            updateSteps.Add(new MultiImageLoadingStep(() => images.GetBluetoothActivationImagesAsync(),
                targetBufferManager,
                null,
                "Activating the Bluetooth main application image and deactivating the recovery image."));

            // reboot to user program
            updateSteps.Add(new DeviceRebootStep(true));

            // Makes the image conditions, when present, available as a step dependency;
            // DeviceReconnectingStep requires an IFirmwareImageConditions so it can clear the
            // cached conditions.
            context.StepDependencies.AddIfNotNull(images.ImageConditions);

            return updateSteps;
        }
    }
}
