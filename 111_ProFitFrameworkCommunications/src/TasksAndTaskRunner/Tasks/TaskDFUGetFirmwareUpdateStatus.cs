/*
 * Reads one hearing aid's DFU state and error code through the Piccolo DFU subsystem, using the
 * V1a status command when the device supports it and V1 otherwise. Static helpers classify a
 * state. The confirmation task creates a fresh instance of this read-only task for each side.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskDFUGetFirmwareUpdateStatus
        : CommunicationsTask<(DfuStatesV1 State, DfuErrors Error)>
    {
        public TaskDFUGetFirmwareUpdateStatus(Side side)
            : base(side)
        {
        }

        protected override async Task<(DfuStatesV1 State, DfuErrors Error)> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default(CancellationToken))
        {
            taskDataProvider.ThrowIfNull(nameof(taskDataProvider));

            IDeviceFirmwareUpdateSubsystem subsystem = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.DeviceFirmwareUpdate;

            DfuStatesV1 dfuState;
            DfuErrors dfuError;

            // V1a is preferred; both commands yield a State and an Error, so callers see the same
            // tuple either way.
            if (subsystem.GetStatusV1a.IsSupported)
            {
                var response = await subsystem.GetStatusV1a.GetStatusAsync().ConfigureAwait(false);
                dfuState = response.State;
                dfuError = response.Error;
            }
            else
            {
                var response = await subsystem.GetStatusV1.GetStatusAsync().ConfigureAwait(false);
                dfuState = response.State;
                dfuError = response.Error;
            }

            return (dfuState, dfuError);
        }

        /// <summary>
        /// Only reads status, never writes to the device.
        /// </summary>
        public override bool IsWriteTask
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True only for the two wait-for-confirm states, a subset of the states
        /// IsImageSwitchInProgress accepts.
        /// </summary>
        public static bool IsWaitingForImageConfirmation(DfuStatesV1 dfuState)
        {
            return (dfuState == DfuStatesV1.WaitForApplicationConfirm || dfuState == DfuStatesV1.WaitForBootloaderConfirm);
        }


        /// <summary>
        /// Accepts the application states from CRC validation through marking the upgrade image
        /// complete, plus the two bootloader states; every other state returns false.
        /// </summary>
        public static bool IsImageSwitchInProgress(DfuStatesV1 dfuState)
        {
            switch (dfuState)
            {
                case DfuStatesV1.ValidateCrcApplication:
                case DfuStatesV1.WaitForApplicationConfirm:
                case DfuStatesV1.ApplicationConfirmApplication:
                case DfuStatesV1.MarkAppUpgradeImageComplete:

                case DfuStatesV1.ValidateCrcBootloader:
                case DfuStatesV1.WaitForBootloaderConfirm:
                    return true;
                default:
                    return false;
            }
        }
    }
}
