/*
 * Builds firmware control and then MHAC for a remote-fitting device while a read is marked in
 * progress, and moves to DelayBeforeNextWirelessState only when both succeed. A missing device
 * connection or any exception ends the state with null. An exception also aborts the fitting
 * unless the device is in a live fitting.
 */
using PRINOZO.Common.Logging;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    public class CreateFwControlAndHacForRemoteFittingState : WirelessDeviceState
    {
        public CreateFwControlAndHacForRemoteFittingState(WirelessDeviceStateMachine stateMachine)
            : base(stateMachine)
        {

        }

        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Without a connection, the error is logged and recorded on the device model, but
            // AbortFittingAsync is not called.
            if (DeviceModel.DeviceConnectionManager.DeviceConnection == null)
            {
                HandleInvalidDeviceConnection();
                return null;
            }

            var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            // The finally clears the read-in-progress flag on success and failure alike.
            try
            {
                connectionActivityReporter.SetReadInProgress(true);

                await CreateFirmwareControlAsync()
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogFirmwareControlException(ex);
                // In a live fitting the exception is only logged, and the state returns null
                // without aborting.
                if (!DeviceModel.IsInLiveFitting)
                {
                    // For my hearing aids we don't want MHAC gets created, but for regular hearing aids we need it.
                    bool doNotCreateMHAC = DeviceModel.HearingAidInitializationState == HearingAidInitializationState.FwControlCreationFailed ||
                        DeviceModel.HearingAidInitializationState == HearingAidInitializationState.MhacCreationFailed;
                    await StateMachine.AbortFittingAsync(ex, true, doNotCreateMHAC)
                        .ConfigureAwait(false);
                }

                return null;
            }
            finally
            {
                connectionActivityReporter.SetReadInProgress(false);
            }

            // CreateFWControlAsync can leave FirmwareControl null without throwing.
            // CreateFirmwareControlAsync then skips MHAC, and this state returns null.
            var successful = (DeviceModel.FirmwareControl != null) && !DeviceModel.MHACCreationFailed;
            if (successful && DeviceModel.IsInLiveFitting)
            {
                // Only a live fitting has its connection status raised to ConnectedInFitting here.
                connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.ConnectedInFitting);
            }

            return successful ? new DelayBeforeNextWirelessState(StateMachine) : null;
        }

        private async Task CreateFirmwareControlAsync()
        {
            await DeviceModel.CreateFWControlAsync()
                .ConfigureAwait(false);

            if (DeviceModel.FirmwareControl != null)
            {
                Log.Info(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: FWControl is created."), null);
                await DeviceModel.CreateMHACAsync()
                    .ConfigureAwait(false);
                Log.Info(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: MHAC is created."), null);
            }
        }

        private void HandleInvalidDeviceConnection()
        {
            var invalidOp = new InvalidOperationException("The remote device connection has not been established.");
            LogFirmwareControlException(invalidOp);

            // Records the error on the device model without aborting the fitting.
            DeviceModel.SetForFirmwareReadException(invalidOp, false);
        }

        private void LogFirmwareControlException(Exception exception)
        {
            Log.Error($"{DeviceModel.LoggingIdentity}: Unable to create firmware control for remote device.", exception);
        }
    }
}
