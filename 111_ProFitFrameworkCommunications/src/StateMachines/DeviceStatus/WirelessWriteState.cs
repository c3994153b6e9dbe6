/*
 * Writes one side's pending parameter changes through the task runner, then moves on to the delay
 * state. If the write fails, a remote fitting whose connection is still open is reported as
 * disconnected and reconnected. Otherwise the live connection status decides between carrying on
 * and entering disconnected mode. The write-in-progress flag stays set for the whole attempt and
 * is cleared in finally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Parameters;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
	public class WirelessWriteState : WirelessDeviceState
	{
		public WirelessWriteState(IWirelessDeviceStateMachine stateMachine)
			: base(stateMachine) { }

		public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
		{
			// If cancellation was already requested, returning null ends the machine before the
			// write flag is touched.
			if (cancellationToken.IsCancellationRequested)
			{
				return null;
			}

			var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
			bool isRemoteFitting = StateMachine.ProgrammerModel.IsZenrovioRemoteFittingProgrammer;
			try
			{
				connectionActivityReporter.SetWriteInProgress(true);

				// The refresh context is handled manually only inside a fitting session whose
				// services do not already do this when changes are committed.
				var manualRefreshContext = StateMachine.CommUI.IsInFittingSession &&
				                           !StateMachine.StateMachineFittingServices.ManualRefreshContextWhenCommittingChanges;

				// The keys are taken before the write, so only these identifiers are marked
				// completed, and not values that become pending during the write.
				var parameterIdentifiers = DeviceModel.MarketedHearingAidController.HearingAidController.GetPendingParameterValues().Keys;
				var task = new TaskWriteChanges(StateMachine.Dormerex2Side, manualRefreshContext);
				await TaskRunner.ExecuteTaskAsync(task, cancellationToken).ConfigureAwait(false);
				// The task records a failure in its Exception property instead of throwing. Any
				// recorded failure is rethrown so the catch below handles it; in a remote fitting
				// that takes the disconnect and reconnect path.
				if (task.Exception != null)
				{
					//Force return to the failure handling Path.
					throw task.Exception;
				}

				ParameterWriteMonitor.SetCompleted(parameterIdentifiers);
				return new DelayBeforeNextWirelessState(StateMachine);
			}
			catch (OperationCanceledException)
			{
				// Cancellation during the write ends the machine without any failure handling.
				return null;
			}
			catch (Exception ex)
			{
				Log.Error($"{DeviceModel.LoggingIdentity}: Exception when writing to the hearing aid.", ex);
				if (isRemoteFitting)   //Force disconnect/ reconnect / Recover Path.
				{
					// A missing connection counts as closed and skips the remote reconnect path.
					var is_connection_closed = DeviceModel.DeviceConnectionManager.DeviceConnection?.IsClosed ?? true;
					if (!is_connection_closed)
					{
						StateMachine.CommunicationsManager.ForceLiveDisconnectedMode(DeviceModel.Side);
						await StateMachine.CommunicationsManager.ProgrammerStateMachine
							.RemoteSessionConnectionManager.ProcessRemoteDeviceDisconnectedMessageAsync(DeviceModel.Side).ConfigureAwait(false);
						return new RemoteFittingReestablishConnectionState(StateMachine);
					}
				}

				var isConnected = false;

				try
				{
					isConnected = (await DeviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync(true).ConfigureAwait(false)).IsConnected();
				}
				catch (Exception statusE)
				{
					Log.Error("Exception reading connections status", statusE);
				}

				// If the device still reports connected, the error goes to the unhandled exception
				// manager and writing continues via the delay state. Otherwise the status is set
				// to live disconnected mode and the method falls through to the end.
				if (isConnected)
				{
					UnhandledExceptionManager.Instance.HandleUnhandledException(ex);
					return new DelayBeforeNextWirelessState(StateMachine);
				}
				else
				{
					connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.LiveDisconnectedMode);
				}
			}
			finally
			{
				connectionActivityReporter.SetWriteInProgress(false);
			}

			// This is reached only after a failure while not connected. A remote fitting tries to
			// reconnect, and any other fitting goes to the disconnected state.
			return isRemoteFitting ? (WirelessDeviceState)
							new RemoteFittingReestablishConnectionState(StateMachine) : new WirelessDeviceDisconnectedState(StateMachine);
		}
	}
}
