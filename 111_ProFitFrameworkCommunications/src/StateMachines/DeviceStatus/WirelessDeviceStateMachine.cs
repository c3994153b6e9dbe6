using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.DataTracking;
using ProFit.Framework.UnhandledExceptions;
using Nito.AsyncEx;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
	/// <summary>
	/// Drives the wireless device states for one hearing-aid side. IsExecuting reads the completion
	/// and stopping flags under _waitForCompleteLock so that both are seen together.
	/// </summary>
	public class WirelessDeviceStateMachine : IWirelessDeviceStateMachine
	{
		private readonly bool _attemptingRecovery;
		private readonly IHearingAidExceptionLogger _hearingAidExceptionLogger;
		private readonly IBasicLog _log;
		private bool _isCompleted;
		private Exception _unhandledException;
		private bool _isAborting = false;
		private readonly object _waitForCompleteLock = new object();
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		private ManualResetEvent _isCompleteEventHandle;
		private int _waitCount;

		public IProgrammerModel ProgrammerModel { get; }
		public ProgrammerStateMachine ProgrammerStateMachine { get; set; }
		public IDeviceModel DeviceModel { get; }
		/// <summary>
		/// Side and Dormerex2Side expose the same device side in the two side types the callers use.
		/// </summary>
		public ProFit.Framework.Components.FittingSide Side => DeviceModel.Side.ToFittingSide();
		public PRINOZO.Common.ComponentFramework.Data.Side Dormerex2Side => DeviceModel.Side;
		public ICommunicationsManager CommunicationsManager { get; }
		public ICommunicationsUI CommUI { get; }
		public IStateMachineFittingServices StateMachineFittingServices { get; }
		public bool NotifyIfRecoveredFromDisconnect { get; set; }
		/// <summary>
		/// A countdown event from Nito.AsyncEx that can be awaited without blocking a thread.
		/// </summary>
		public AsyncCountdownEvent DevicePairingSynchronizationEvent { get; }

		/// <summary>
		/// Set when features changed and the aid should be written; the delay state waits on it.
		/// </summary>
		public AsyncAutoResetEvent FeatureChangedEvent { get; } = new AsyncAutoResetEvent(false);

		public InstrumentConnectionStatus DeviceConnectionStatus => DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus;

		public bool IsCompleted
		{
			get
			{
				lock (_waitForCompleteLock)
				{
					return _isCompleted;
				}
			}
		}

		public Exception UnhandledException => _unhandledException;

		public event EventHandler OnCompleting;

		/// <summary>
		/// Starts the wireless states for one side: a remote fitting creates its firmware control over the
		/// existing remote connection, any other fitting first establishes the wireless connection.
		/// </summary>
		public WirelessDeviceStateMachine(IProgrammerModel progModel, ICommunicationsManager communicationsManager, ICommunicationsUI communicationsUI,
			ProgrammerStateMachine progStateMachine, IDeviceModel deviceModel, AsyncCountdownEvent devicePairingSynchronizationEvent = null,
			bool attemptingRecovery = false, IHearingAidExceptionLogger hearingAidExceptionLogger = null)
		{
			ProgrammerModel = progModel;
			CommunicationsManager = communicationsManager;
			CommUI = communicationsUI;
			ProgrammerStateMachine = progStateMachine;
			DeviceModel = deviceModel;
			DevicePairingSynchronizationEvent = devicePairingSynchronizationEvent;
			_attemptingRecovery = attemptingRecovery;
			_hearingAidExceptionLogger = hearingAidExceptionLogger ?? HearingAidExceptionLogger.Common;
			_log = BasicLogManager.GetLogger(GetType());
			StateMachineFittingServices = CommUI.CreateWorkflowFittingServices(CommunicationsManager);

			// As in the wired machine: without a task runner no state can execute.
			if (CommunicationsManager.TaskRunner == null)
			{
				_isCompleted = true;
				_log.Warn(FormattableString.Invariant($"Wireless device state machine not started due to missing {nameof(ICommunicationsTaskRunner)}"));
				return;
			}

			Run(ProgrammerModel.IsZenrovioRemoteFittingProgrammer
				? new CreateFwControlAndHacForRemoteFittingState(this)
				: new EstablishWirelessConnectionState(this, 4, _attemptingRecovery, _hearingAidExceptionLogger));
		}

		/// <summary>
		/// Asks for a write; the delay state between connections wakes on <see cref="FeatureChangedEvent"/>
		/// and enters the write state.
		/// </summary>
		public void PerformWrite(bool firstAttempt)
		{
			if (firstAttempt)
			{
				DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>().SetWriteInProgress(true, false);
			}

			FeatureChangedEvent.Set();
		}

		public void Stop()
		{
			lock (_waitForCompleteLock)
			{
				if (_isCompleted)
				{
					return;
				}

				_cancellationTokenSource.Cancel();
			}
		}

		public async Task AbortFittingAsync(Exception exception, bool abortBothSides = false, bool hasUserBeenNotified = false)
		{
			if (!IsExecuting || _isAborting)
			{
				return;
			}

			_isAborting = true;
			string exceptionMessage = exception != null ? FormattableString.Invariant($" due to: {exception.Message}") : ".";
			_log.Warn(FormattableString.Invariant($"Device initialization aborted {exceptionMessage}"));

			if (DeviceModel.IsInLiveFitting)
			{
				await DeviceModel.ExitLiveFittingAsync(false, false, false).ConfigureAwait(false);
			}
			else
			{
				DeviceModel.SetInitializationAborted(exception, false, hasUserBeenNotified);
			}

			if (abortBothSides && CommunicationsManager.FittingSide == FittingSide.Binaural
				&& ProgrammerStateMachine.DeviceStateMachines[Dormerex2Side.GetOtherSide()] is IWirelessDeviceStateMachine otherMachine)
			{
				_ = otherMachine.AbortFittingAsync(null, hasUserBeenNotified: hasUserBeenNotified);
			}

			Stop();
			_isAborting = false;
		}

		private void Run(WirelessDeviceState firstState)
		{
			Task.Run(async () =>
			{
				try
				{
					var cancellationToken = _cancellationTokenSource.Token;
					WirelessDeviceState nextState = firstState;
					while (nextState is not null)
					{
						WirelessDeviceState currentState = nextState;
						try
						{
							_log.Info(FormattableString.Invariant($"[{Side}] Executing state {currentState.GetType().Name}."));
							nextState = await currentState.EnterAsync(cancellationToken).ConfigureAwait(false);
							if (cancellationToken.IsCancellationRequested)
							{
								break;
							}
						}
						catch (Exception exception)
						{
							_log.Error(FormattableString.Invariant($"Unhandled exception from {currentState}"), exception);
							_unhandledException = exception;
							break;
						}
					}

					_log.Debug(FormattableString.Invariant($"State machine has completed on the {Side} side"));
					try
					{
						OnCompleting?.Invoke(this, EventArgs.Empty);
					}
					catch (Exception e)
					{
						_log.Error(FormattableString.Invariant($"Unhandled exception from {nameof(OnCompleting)} subscriber"), e);
					}
				}
				finally
				{
					lock (_waitForCompleteLock)
					{
						_isCompleted = true;
						_isCompleteEventHandle?.Set();
						_cancellationTokenSource.Dispose();
						_cancellationTokenSource = null;
					}
				}
			});
		}

		public void WaitForFinished()
		{
			lock (_waitForCompleteLock)
			{
				if (_isCompleted)
				{
					return;
				}

				_waitCount++;
				_isCompleteEventHandle ??= new ManualResetEvent(false);
			}

			_isCompleteEventHandle.WaitOne();

			lock (_waitForCompleteLock)
			{
				if (--_waitCount == 0)
				{
					_isCompleteEventHandle.Dispose();
					_isCompleteEventHandle = null;
				}
			}
		}

		/// <summary>
		/// Get if the state machine is currently doing something.
		/// </summary>
		/// <remarks>
		/// This is <c>true</c> when executing in any state from the start of the state machine until the point
		/// where <see cref="Stop"/> has been called and the current state has been canceled.
		/// </remarks>
		public bool IsExecuting
		{
			get
			{
				lock (_waitForCompleteLock)
				{
					// False as soon as a stop is requested, even if the current state is still
					// running.
					return !IsCompleted && !IsStopping;
				}
			}
		}

		/// <summary>
		/// Get if the state machine has been requested to stop.
		/// </summary>
		/// <remarks>
		/// This is <c>true</c> from just after <see cref="Stop"/> has been called until the state machine has
		/// been stopped and <see cref="WaitForFinished"/> returns.
		/// </remarks>
		public bool IsStopping
		{
			get
			{
				lock (_waitForCompleteLock)
				{
					return !IsCompleted && _cancellationTokenSource?.IsCancellationRequested == true;
				}
			}
		}
	}
}
