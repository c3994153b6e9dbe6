/*
 * Sends a reset command to one hearing aid and waits until it reconnects, or, when not waiting for
 * reboot, until the connection changes. In waiting mode it swaps the device's reconnection plan
 * for a silent reconnection plan. That plan is either supplied or built with a 10 second delay and
 * a 60 second timeout, and its IsReconnecting event sets the reset-complete event. The finally
 * block detaches every handler and restores the plan captured at the start, whatever the outcome.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskDFUResetAid : TaskDFUBase
    {
        /// <summary>
        /// In seconds; used when building the default silent plan and as the wait fallback when no
        /// plan exists.
        /// </summary>
        private const int SilentReconnectTimeout = 60;
        /// <summary>
        /// In seconds; added to every wait timeout.
        /// </summary>
        private const int DelayBeforeReconnectInSeconds = 10;

        /// <summary>
        /// When false, no plan is swapped and the first connection change alone completes the wait.
        /// </summary>
        private bool _waitForReboot = true;
        private IReconnectHearingAidPlan _originalDeviceReconnectionPlan;
        private IReconnectHearingAidPlan _silentReconnectReconnectionPlan;
        private IReconnectionPlanManager _reconnectionPlanManager;
        private IDeviceModel _deviceModel;
        /// <summary>
        /// Created unsignalled on each run; set by either the reconnect handler or the
        /// connection-change handler.
        /// </summary>
        AsyncManualResetEvent _resetCompleteEvent;
        /// <summary>
        /// Set by the connection-change handler; lets the catch skip the generic error log once the
        /// connection has changed.
        /// </summary>
        private Boolean _didConnectionDrop = false;

        public TaskDFUResetAid(Side side,
            IBasicLog logger,
            IReconnectHearingAidPlan silentReconnectOverride = null,
            bool waitForReboot = true)
            : base(side, logger)
        {
            _silentReconnectReconnectionPlan = silentReconnectOverride;
            _waitForReboot = waitForReboot;
        }

        protected override DfuProgress DfuProgress
        {
            get
            {
                return DfuProgress.None;
            }
        }

        protected async override System.Threading.Tasks.Task ExecuteDFUTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, System.Threading.CancellationToken cancellationToken)
        {
            var deviceModel = taskDataProvider.GetDeviceModel(Side);
            _deviceModel = deviceModel;

            _reconnectionPlanManager = deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();

            // Captured before any swap so the finally block can put it back.
            _originalDeviceReconnectionPlan = _reconnectionPlanManager.ReconnectionPlan;


            _resetCompleteEvent = new AsyncManualResetEvent(false);

            if (_waitForReboot)
            {
                if (_silentReconnectReconnectionPlan is null)
                {
                    // The built plan receives the manager and the plan currently in use.
                    _silentReconnectReconnectionPlan = new SilentReconnectionPlan(_reconnectionPlanManager, DelayBeforeReconnectInSeconds, SilentReconnectTimeout, _reconnectionPlanManager.ReconnectionPlan);
                }

                _silentReconnectReconnectionPlan.IsReconnecting += SilentReconnectionPlanIsReconnect;
                _reconnectionPlanManager.UseAlternateReconnectionPlan(_silentReconnectReconnectionPlan);
                _reconnectionPlanManager.ReconnectionPlanChanged += UnsubscribeSilentReconnectionPlanIfPlanChanges;
            }

            // Subscribed in both modes, so the connection handler always records the change.
            deviceModel.DeviceConnectionManager.DeviceConnectionChanged += DeviceConnectionManager_DeviceConnectionChanged;

            try
            {
                // A cancelled token returns before the reset is sent; the finally block still
                // restores the plan.
                if (cancellationToken.IsCancellationRequested)
                {
                    TrackData.TrackDfuAgentProgress(Side, DfuProgress.Aborted_ToReset, false, "cancellationToken was cancelled before resetting an aid that required an image switch.");
                    Status = CommunicationsTaskStatus.Aborted;
                    return;
                }

                var resetV1 = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.System.ResetV1;
                await resetV1.ResetAsync().ConfigureAwait(false);

                // The timeout is the plan's ReconnectAttemptDuration plus 10 seconds. With no
                // plan, which is possible only when not waiting for reboot and no override was
                // given, it is 60 + 10 = 70 seconds.
                await _resetCompleteEvent.WaitAsync(cancellationToken)
                    .WithTimeout(cancellationToken, (_silentReconnectReconnectionPlan?.ReconnectAttemptDuration ?? TimeSpan.FromSeconds(SilentReconnectTimeout)) + TimeSpan.FromSeconds(DelayBeforeReconnectInSeconds))
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (!_didConnectionDrop)
                {
                    LogErrorMessage($"An error occurred attempting to reset {deviceModel.LoggingIdentity}", e);
                }

                if (e is TimeoutException)
                {
                    LogWarningMessage($"Failed to reconnect to the aid after reset {deviceModel.LoggingIdentity}");
                }
                else
                {
                    LogErrorMessage($"An error occurred after the connection dropped while attempting to reset {deviceModel.LoggingIdentity}", e);
                }

                // The connection is closed before the exception propagates.
                deviceModel.DeviceConnectionManager.CloseConnection();
                throw e;
            }

            finally
            {
                // Handlers are detached and the original plan restored even after cancellation or
                // timeout.
                deviceModel.DeviceConnectionManager.DeviceConnectionChanged -= DeviceConnectionManager_DeviceConnectionChanged;
                if (_silentReconnectReconnectionPlan != null) _silentReconnectReconnectionPlan.IsReconnecting -= SilentReconnectionPlanIsReconnect;
                _reconnectionPlanManager.ReconnectionPlanChanged -= UnsubscribeSilentReconnectionPlanIfPlanChanges;
                _reconnectionPlanManager.UseAlternateReconnectionPlan(_originalDeviceReconnectionPlan);
            }
        }

        private void SilentReconnectionPlanIsReconnect(object sender, EventArgs e)
        {
            LogDebugMessage("Silent reconnect completed successfully.");
            _resetCompleteEvent.Set();
        }

        /// <summary>
        /// The handler detaches itself on the first notification, so only the first connection
        /// change counts. In non-waiting mode that change completes the wait.
        /// </summary>
        private void DeviceConnectionManager_DeviceConnectionChanged(object sender, EventArgs e)
        {
            _didConnectionDrop = true;
            _deviceModel.DeviceConnectionManager.DeviceConnectionChanged -= DeviceConnectionManager_DeviceConnectionChanged;
            if(!_waitForReboot)
            {
                _resetCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Once the manager holds a plan other than the silent one, this handler detaches itself.
        /// It does not end the wait.
        /// </summary>
        private void UnsubscribeSilentReconnectionPlanIfPlanChanges(object sender, EventArgs e)
        {
            if (!ReferenceEquals(_reconnectionPlanManager.ReconnectionPlan, _silentReconnectReconnectionPlan))
            {
                LogDebugMessage(System.FormattableString.Invariant($"Reconnection plan changed from Silent reconnect to new plan of type {_reconnectionPlanManager.ReconnectionPlan?.GetType().Name ?? "null"}"));
                _reconnectionPlanManager.ReconnectionPlanChanged -= UnsubscribeSilentReconnectionPlanIfPlanChanges;
            }
        }
    }
}
