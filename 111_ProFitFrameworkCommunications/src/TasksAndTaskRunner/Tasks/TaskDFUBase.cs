/*
 * Base for device firmware update tasks. Subclasses supply the actual work and a DfuProgress
 * value, and the base wraps the run. It records a tracking event with success or failure and a
 * reason, and it logs failures. When a failure matches the signature of a stuck flash bit, it sets
 * HasStuckBit, which turns CanRestart off. Every exception is rethrown after it has been recorded.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public abstract class TaskDFUBase : CommunicationsTask, ITaskDFU
    {
        private IBasicLog _logger;

        /// <summary>
        /// Read after the run ends or fails, so the tracking event reports the progress the
        /// subclass had reached.
        /// </summary>
        protected abstract DfuProgress DfuProgress { get; }

        protected abstract Task ExecuteDFUTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken);

        public TaskDFUBase(Side side, IBasicLog logger) : base(side)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            try
            {
                await ExecuteDFUTaskImplAsync(taskDataProvider, cancellationToken).ConfigureAwait(false);
                TrackData.TrackDfuAgentProgress(Side, DfuProgress, true, null);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is tracked with its own reason. It is not logged as an error and is
                // not checked for a stuck bit.
                TrackData.TrackDfuAgentProgress(Side, DfuProgress, false, "cancellationToken was cancelled.");
                throw;
            }
            catch (Exception ex)
            {
                TrackData.TrackDfuAgentProgress(Side, DfuProgress, false, $"Exception {ex.Message}");
                LogErrorMessage("Device firmware update failed due to an exception.", ex);
                // The base only ever sets HasStuckBit to true; it never clears it.
                if (CouldAStuckBitHaveCausedThisException(ex))
                {
                    HasStuckBit = true;
                }
                throw;
            }
        }

        public bool HasStuckBit { get; protected set; }

        /// <summary>
        /// Virtual so that subclasses can add further conditions that block a restart.
        /// </summary>
        public virtual bool CanRestart => !HasStuckBit;

        protected bool CouldAStuckBitHaveCausedThisException(Exception ex)
        {
            if (ex is DfuAgentRequestedOperationFailedException dfuRequestOperationFailed)
            {
                // Only this pairing counts as a stuck bit: a failed DfuCheckFunctionalState
                // request with error SendTwoArgFailed. Every other failure returns false.
                if(dfuRequestOperationFailed.RequestedOperation == DfuRequestsV1.DfuCheckFunctionalState &&
                    dfuRequestOperationFailed.ErrorCode == DfuErrors.SendTwoArgFailed)
                {
                    _logger.Error($"A bit in flash may be stuck in the inactivate partition. The DFU agent returned error code {dfuRequestOperationFailed.ErrorCode} in response to request {dfuRequestOperationFailed.RequestedOperation} from initial state {dfuRequestOperationFailed.InitialState}");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// These helpers give subclasses access to the private logger.
        /// </summary>
        protected void LogErrorMessage(string message, Exception ex)
        {
            _logger.Error(message, ex);
        }
        protected void LogDebugMessage(string message)
        {
            _logger.Debug(message);
        }
        protected void LogWarningMessage(string message)
        {
            _logger.Warn(message);
        }
        protected void LogInfoMessage(string message)
        {
            _logger.Info(message);
        }
    }
}
