/*
 * Confirms a newly written firmware image on one hearing aid, or on both in one call when the
 * protocol pair reports Binaural support. GetProtocols first fetches the protocol for each needed
 * side. GetDeviceFirmwareUpgradeStatuses then reads each side's DFU state and error. Only after
 * that is the image-confirmation component called. On failure, a tracking record is written for
 * each side and the device's exception log is pulled where a connection exists. Affected sides
 * accumulate in ExceptionSide before the original exception is rethrown. DfuProgress exposes the
 * last progress value, which is reset at the start of every run.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskDFUBinauralFirmwareImageConfirmation : TaskDFUBase, ITaskDFUBinauralFirmwareImageConfirmation
    {
        /// <summary>
        /// Supplies the firmware version passed to both confirmation calls and written in the error
        /// log.
        /// </summary>
        private IDeviceFirmwareUpdatePackage _firmwareUpdatePackage;

        /// <summary>
        /// Set to Failed_ToConfirm at the start of each run and to Confirmed when a confirm call
        /// returns; read back through the DfuProgress override.
        /// </summary>
        private DfuProgress _mostRecentDfuProgress;
        private bool _isBinaural;

        public TaskDFUBinauralFirmwareImageConfirmation(Side side,
                                                        IDeviceFirmwareUpdatePackage FirmwareUpdatePackage,
                                                        bool isBinaural,
                                                        IBasicLog logger)
            : base(side, logger)
        {
            _firmwareUpdatePackage = FirmwareUpdatePackage.ThrowIfNull(nameof(FirmwareUpdatePackage));
            _isBinaural = isBinaural;
            // Starts with no sides; GetProtocols and the failure paths in ExecuteDFUTaskImplAsync
            // add sides to it with AddSide.
            ExceptionSide = FittingSide.None;
        }

        public override Boolean CanRestart
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Sides reported as at fault: a missing protocol, a disconnected device, an unreadable or
        /// non-empty exception log, or, as a fallback, the task's own Side.
        /// </summary>
        public FittingSide ExceptionSide
        {
            get; private set;
        }

        protected override DfuProgress DfuProgress
        {
            get
            {
                return _mostRecentDfuProgress;
            }
        }

        protected override async System.Threading.Tasks.Task ExecuteDFUTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            // Pessimistic default, so a cancellation return or any exception leaves progress
            // failed unless a confirm call has completed.
            _mostRecentDfuProgress = DfuProgress.Failed_ToConfirm;

            LogDebugMessage(System.FormattableString.Invariant($"Entering {nameof(TaskDFUBinauralFirmwareImageConfirmation)}"));

            try
            {
                // Throws before any device work if a required side has no protocol, after
                // recording every missing side.
                Pair<IProtocol> protocols = GetProtocols(taskDataProvider); //helper method to retrieve (and throw exceptions) left/right protocols

                // The statuses are read before confirming so the inner catch can attach each
                // side's state and error to its exception records. This call sits outside the
                // inner try, so a failure here goes straight to the outer catch.
                var statuses = await GetDeviceFirmwareUpgradeStatuses(protocols.SupportedSide, taskDataProvider).ConfigureAwait(false);

                try
                {
                    IProtocol protocol = protocols[Side];

                    IDeviceFirmwareUpdateImageConfirmation ImageConfirmation =
                        protocol.GetComponent<IDeviceFirmwareUpdateImageConfirmation>();

                    // Cancellation is checked only once, before confirming; the task returns
                    // without throwing and marks itself Aborted.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Status = CommunicationsTaskStatus.Aborted;
                        TrackData.TrackDfuAgentProgress(Side, DfuProgress.Aborted_ToConfirm, false, "cancellationToken was cancelled before confirming the image.");
                        return;
                    }

                    // The binaural path confirms both images in one call using the other side's
                    // protocol, then tracks Confirmed for both sides.
                    if (protocols.SupportedSide == FittingSide.Binaural)
                    {
                        await ImageConfirmation.ConfirmPairedTargetImagesAsync(protocol, protocols[Side.GetOtherSide()], _firmwareUpdatePackage.FirmwareVersion).ConfigureAwait(false);

                        _mostRecentDfuProgress = DfuProgress.Confirmed;
                        TrackData.TrackDfuAgentProgress(Side, DfuProgress.Confirmed, true);
                        TrackData.TrackDfuAgentProgress(Side.GetOtherSide(), DfuProgress.Confirmed, true);
                    }
                    else
                    {
                        await ImageConfirmation.ConfirmTargetImageAsync(protocol, _firmwareUpdatePackage.FirmwareVersion).ConfigureAwait(false);

                        _mostRecentDfuProgress = DfuProgress.Confirmed;
                        TrackData.TrackDfuAgentProgress(Side, DfuProgress.Confirmed, true);
                    }

                }
                catch (Exception ex)
                {
                    _mostRecentDfuProgress = DfuProgress.Confirmed;

                    // Runs for every side covered by SupportedSide, not only the task's own Side,
                    // so a binaural failure gathers diagnostics from both aids.
                    foreach (Side side in protocols.SupportedSide.GetSingleDormerex2SideIterator())
                    {
                        TrackData.TrackDfuAgentProgress(side, DfuProgress.Confirmed, false, "Exception " + ex.Message);

                        IDeviceConnection devConn = taskDataProvider.GetProFitDeviceConnection(side);

                        // With no connection object or no live connection, the log read is skipped
                        // and the side is counted as at fault.
                        if (devConn is not null && await devConn.IsConnectedAsync().ConfigureAwait(false))
                        {
                            IHearingAidExceptionService exceptionLogService =
                                protocols[side].GetComponent<IHearingAidExceptionService>();

                            // The inner try keeps one side's log-read failure from stopping the
                            // loop over the other side, and from replacing the original exception.
                            try
                            {
                                IHearingAidExceptionLog aidExceptionLog = await exceptionLogService.PullExceptionLogFromHearingAidAsync(false, cancellationToken).ConfigureAwait(false);
                                TrackData.TrackDfuExceptionRecordsFromAidOnFailureToStartOrConfirmTargetImage(side, statuses[side].State, statuses[side].Error, aidExceptionLog);

                                if (aidExceptionLog.MostRecentException is not null)
                                {
                                    ExceptionSide = ExceptionSide.AddSide(side);
                                }
                            }
                            catch (Exception innerEx)
                            {
                                LogWarningMessage($"Side {side} Could not read exception records from device {taskDataProvider.GetDeviceModel(side).LoggingIdentity}; {innerEx.Message}");
                                ExceptionSide = ExceptionSide.AddSide(side);
                            }
                        }
                        else
                        {
                            ExceptionSide = ExceptionSide.AddSide(side);
                        }
                    }

                    // Rethrows the confirmation failure to the outer catch, which logs it.
                    throw;
                }

            }
            catch (Exception e)
            {
                LogErrorMessage($"Caught {e.Message} attempting to confirm the target firmware version {_firmwareUpdatePackage.FirmwareVersion}", e);

                // Fallback so callers always get at least the task's own side. An example is a
                // status-read failure, which never reaches the per-side loop.
                if (ExceptionSide == FittingSide.None)
                {
                    ExceptionSide = ExceptionSide.AddSide(Side);
                }

                throw;
            }
            finally
            {
                LogDebugMessage(System.FormattableString.Invariant($"Leaving {nameof(TaskDFUBinauralFirmwareImageConfirmation)}"));
            }
        }

        /// <summary>
        /// Fetches the left protocol when Side is Left or the task is binaural, and the right
        /// protocol likewise. All missing sides are gathered before throwing, so if both are null
        /// in binaural mode, ExceptionSide becomes Left plus Right and the message names both.
        /// </summary>
        private Pair<IProtocol> GetProtocols(ICommunicationsTaskDataProvider taskDataProvider)
        {
            Pair<IProtocol> protocols = new();

            if (Side == Side.Left || _isBinaural)
            {
                protocols.Left = taskDataProvider.GetProtocol(Side.Left);
                if (protocols.Left is null)
                {
                    ExceptionSide = ExceptionSide.AddSide(FittingSide.Left);
                }
            }

            if (Side == Side.Right || _isBinaural)
            {
                protocols.Right = taskDataProvider.GetProtocol(Side.Right);
                if (protocols.Right is null)
                {
                    ExceptionSide = ExceptionSide.AddSide(FittingSide.Right);
                }
            }

            if (ExceptionSide != FittingSide.None)
            {
                throw new Exception($"Could not retrieve the Protocol for the {ExceptionSide} side");
            }

            return protocols;
        }

        /// <summary>
        /// Pair entries for sides outside the iterated sides keep their default tuple.
        /// </summary>
        private async Task<IReadOnlyPair<(DfuStatesV1 State, DfuErrors Error)>> GetDeviceFirmwareUpgradeStatuses(FittingSide sides, ICommunicationsTaskDataProvider taskDataProvider)
        {
            Pair<(DfuStatesV1 State, DfuErrors Error)> statuses = new Pair<(DfuStatesV1 State, DfuErrors Error)>();
            foreach (Side currSide in sides.GetDormerex2SingleSideIterator())
            {
                // Created a local instance of TaskDFUGetFirmwareUpdateStatus given DFU v1 expects a new connection
                // for these commands.
                (DfuStatesV1 dfuState, DfuErrors dfuError) = await ((ICommunicationsTask<(DfuStatesV1 State, DfuErrors Error)>)new TaskDFUGetFirmwareUpdateStatus(currSide)).ExecuteTaskAsync(taskDataProvider).ConfigureAwait(false);

                TrackData.TrackDfuAgentStateChanges(currSide, dfuState, dfuError);

                // Computed only for the debug log; the result does not gate confirmation.
                Boolean waitingForFirmwareImageConfirmation = TaskDFUGetFirmwareUpdateStatus.IsWaitingForImageConfirmation(dfuState);

                LogDebugMessage($"{currSide} aid ready to confirm: {waitingForFirmwareImageConfirmation}");

                // Stored per side for the exception-record tracking in ExecuteDFUTaskImplAsync.
                statuses[currSide] = (dfuState, dfuError);
            }
            return statuses;
        }

    }
}
