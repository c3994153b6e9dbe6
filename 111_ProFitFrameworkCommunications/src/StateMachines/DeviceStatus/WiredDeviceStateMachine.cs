namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.FCP.FirmwareControl;
    using ProFit.Framework.Communications.Connection;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
    using ProFit.Framework.Communications.TasksAndTaskRunner;
    using ProFit.Framework.Components;

    /// <summary>
    /// Drives one ear's wired connection as a chain of states. Each state's EnterAsync returns the
    /// next, and the chain ends on null, on cancellation or on an exception. The constructor starts
    /// the chain on a pool thread, so completion is signalled through IsCompleted, WaitForFinished
    /// and OnCompleting rather than through a returned task.
    /// </summary>
    public class WiredDeviceStateMachine : IWiredDeviceStateMachine
    {
        #region < Primary lock objects >

        /// <summary>
        /// The lock object for the <see cref="CurrentState"/> and <see cref="_cancellationTokenSource"/>.
        /// </summary>
        private readonly object _waitForCompleteLock = new object();

        /// <summary>
        /// Lock object for safely accessing and changing the unhandled exception.
        /// </summary>
        private readonly object _exceptionLock = new object();

        /// <summary>
        /// Lock object for safely accessing and changing write status.
        /// </summary>
        private readonly object _writeLock = new object();

        #endregion

        #region < Primary state and fields >

        /// <summary>
        /// Indicates that the state machine has completed executing.
        /// </summary>
        private bool _isCompleted;

        /// <summary>
        /// Diagnostic log.
        /// </summary>
        private readonly IBasicLog _log;

        /// <summary>
        /// An error that occurred during execution State Machine.
        /// </summary>
        private Exception _unhandledException;

        /// <summary>
        /// Used to determine if a write is needed (if the firmware indicates a write is needed when the connection chages from connected to disconnected).
        /// </summary>
        bool _writeNeeded;

        /// <summary>
        /// Used to keep from continuing to run the state machine if it is aborted.
        /// </summary>
        bool _isAborting;

        /// <summary>
        /// Used to signal the state machine to stop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The event used from the <see cref="_waitForCompleteLock"/> to allow one thread to wait for completion of the state machine.
        /// </summary>
        private ManualResetEvent _isCompleteEventHandle;

        /// <summary>
        /// The current count of threads waiting for this state machine to complete.
        /// </summary>
        private int _waitCount;

        #endregion

        #region < Public Properties >

        /// <summary>
        /// Gets the programmer model associated with this device
        /// </summary>
        public IProgrammerModel ProgrammerModel { get; }

        /// <summary>
        /// Gets the Programmer object associated with this device
        /// </summary>
        public ProgrammerStateMachine ProgrammerStateMachine { get; set; }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        public IDeviceModel DeviceModel
        {
            get { return this.WiredDeviceModel; }
        }

        /// <summary>
        /// Gets the wired device model being worked on by the state machine.
        /// </summary>
        public IWiredDeviceModel WiredDeviceModel { get; }

        /// <summary>
        /// Gets the side of the device that is being controlled.
        /// </summary>
        public FittingSide Side
        {
            get { return SideConversions.ToFittingSide(DeviceModel.Side); }
        }

        /// <summary>
        /// Gets the side of the device that is being controlled in PRINOZO.Common.ComponentFramework.Data.Side.
        /// </summary>
        public Side Dormerex2Side
        {
            get { return DeviceModel.Side; }
        }

        /// <summary>
        /// Gets the connection status of the device.
        /// </summary>
        public InstrumentConnectionStatus DeviceConnectionStatus
        {
            get { return this.DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus; }
        }

        /// <summary>
        /// Provides access to the <see cref="ICommunicationsManager"/>.
        /// </summary>
        public ICommunicationsManager CommunicationsManager { get; }

        public ICommunicationsUI CommUI { get; }

        public IStateMachineFittingServices StateMachineFittingServices { get; }

        /// <summary>
        /// Notify the user if the transition from disconnected to connected indicates that the instrument did not power down.
        /// </summary>
        public bool NotifyIfRecoveredFromDisconnect { get; set; }

        #endregion

        #region IDeviceStateMachine Events

        /// <summary>
        /// The state machine is about to complete.
        /// </summary>
        public event EventHandler OnCompleting;

        #endregion

        #region < Primary properties >

        /// <summary>
        /// Gets the current state of the state machine.
        /// </summary>
        internal IWiredDeviceState CurrentState { get; private set; }

        /// <summary>
        /// Gets if the wired state machine is currently executing.
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                lock (_waitForCompleteLock)
                {
                    // Executing means neither completed nor asked to stop. Once Stop is called
                    // this reads false, even though the current state may still be running.
                    return !IsCompleted && !IsStopping;
                }
            }
        }

        /// <summary>
        /// Gets if the state machine has received a signal to stop operating.
        /// </summary>
        public bool IsStopping
        {
            get
            {
                lock (_waitForCompleteLock)
                {
                    // The token source is set to null when the run finishes, so the
                    // null-conditional check keeps this from throwing after completion. A
                    // completed machine never reports stopping.
                    return !IsCompleted && _cancellationTokenSource?.IsCancellationRequested == true;
                }
            }
        }

        /// <summary>
        /// Gets if the state machine has completed executing.
        /// </summary>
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

        /// <summary>
        /// Gets the exception that occured during state machine execution, if any.
        /// </summary>
        public Exception UnhandledException
        {
            get
            {
                return _unhandledException;
            }
        }

        #endregion

        #region < Constructor >

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="communicationsUI">
        /// The interactions required with the communications UI.
        /// </param>
        /// <param name="wiredDeviceModel">
        /// The wired device model to control.
        /// </param>
        public WiredDeviceStateMachine(
            IProgrammerModel progModel,
            ICommunicationsManager communicationsManager,
            ICommunicationsUI communicationsUI,
            ProgrammerStateMachine progStateMachine,
            IWiredDeviceModel wiredDeviceModel,
            IProFitWiredDeviceConnection proFitWiredConnection,
            IFirmwareControl firmwareControl,
            bool isProgrammerRecovery)
        {
            ProgrammerModel = progModel;
            ProgrammerStateMachine = progStateMachine;
            WiredDeviceModel = wiredDeviceModel;

            // Subscribed before the run starts, so a disconnect during the first state already
            // clears a pending write. The run removes this handler when it finishes.
            DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatusChanged +=
                InstrumentConnectionStatusProvider_InstrumentConnectionStatusChanged;

            CommunicationsManager = communicationsManager;
            CommUI = communicationsUI;
            _log = BasicLogManager.GetLogger(GetType());
            StateMachineFittingServices = CommUI.CreateWorkflowFittingServices(CommunicationsManager);

            // Without a task runner no state can execute, so the machine is marked completed up
            // front. WaitForFinished then returns at once, and Run is never called.
            if (CommunicationsManager.TaskRunner == null)
            {
                _isCompleted = true;
                _log.Warn(FormattableString.Invariant($"Wired device state machine not started due to missing {nameof(ICommunicationsTaskRunner)}"));
                return;
            }

            Run(proFitWiredConnection, firmwareControl, isProgrammerRecovery, 0);
        }

        #endregion

        #region < EventHandlers >
        /// <summary>
        /// The wired programmer connection's connection status changed.
        /// </summary>
        /// <param name="sender">Status Provider.</param>
        /// <param name="e">Arguments of the action.</param>
        private void InstrumentConnectionStatusProvider_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            // Any status other than Connected drops a pending write, since the write cannot reach
            // the device. It also clears the wrong-device flag, so a reconnect is judged afresh.
            if (e.NewStatus != InstrumentConnectionStatus.Connected)
            {
                lock (_writeLock)
                {
                    _writeNeeded = false;
                }

                if (DeviceModel.LiveFittingInfo is not null)
                {
                    DeviceModel.LiveFittingInfo.WrongDeviceConnected = false;
                }
            }
        }
        #endregion

        #region < Updating >

        /// <summary>
        /// Perform a write.
        /// </summary>
        /// <param name="firstAttempt">
        /// Whether this is the first (non-recursive call for a given write).
        /// </param>
        public void PerformWrite(bool firstAttempt)
        {
            // The run loop takes this lock too, around its retry, so a request made here and the
            // loop's retry never race on _writeNeeded. The loop calls this method while already
            // holding the lock, which works because the lock is re-entrant.
            lock (_writeLock)
            {
                // Only the caller's first request marks the write as pending and reports it as in
                // progress. The loop's retries pass false, so the activity report is not repeated.
                if (firstAttempt)
                {
                    // Indicate that the device should be written to when possible.
                    _writeNeeded = true;
                    DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>().SetWriteInProgress(true, false);
                }

                // A write already queued behind the current delay state satisfies this request, so
                // the flag is cleared rather than queuing a second write.
                if (IsWriteStateAlreadyQueued())
                {
                    _writeNeeded = false;
                    return;
                }

                // If injection fails, _writeNeeded stays set and the run loop retries at the next
                // state transition.
                if (InjectWriteState())
                {
                    _writeNeeded = false;
                }
            }
        }

        /// <summary>
        /// Attempt to inject a write state.
        /// </summary>
        /// <returns>Whether the write state was injected.</returns>
        private bool InjectWriteState()
        {
            // A write can only be slipped in while the machine is idling in a delay state and the
            // connected instrument is the one in the fitting. In any other state the write stays
            // pending.
            if (CurrentState is DelayBeforeNextWiredState delayState && DeviceModel.IsCurrentlyConnectedInstrumentInFitting)
            {
                try
                {
                    // Short pause before interrupting. Cancellation ends the pause early, and the
                    // exception is swallowed so the interrupt is still attempted.
                    Task.Delay(150, _cancellationTokenSource.Token).Wait(_cancellationTokenSource.Token);
                }
                catch
                {
                }

                return delayState.Interrupt(new WiredWriteState(this));
            }

            return false;
        }

        private bool IsWriteStateAlreadyQueued()
        {
            // Only a delay state holds a queued successor, so any other state means nothing is
            // queued.
            if (CurrentState is not DelayBeforeNextWiredState delayState)
            {
                return false;
            }

            return delayState.NextDeviceState is WiredWriteState;
        }

        #endregion

        #region < Manage Execution >

        /// <summary>
        /// Stop the state machine.
        /// </summary>
        public void Stop()
        {
            // This is the same lock the run's finally block holds when it disposes and nulls the
            // token source. Holding it here, after the completion check, ensures the source still
            // exists when it is cancelled.
            lock (_waitForCompleteLock)
            {
                // Only allow the state machine to be stopped when it is not already stopped.
                if (_isCompleted)
                {
                    return;
                }

                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Starts async abort of the current fitting.
        /// </summary>
        /// <param name="exception">The exception on which the abort should be based or null.</param>
        /// <returns>Awaitable task</returns>
        public async Task AbortFittingAsync(Exception exception, bool abortBothSides = false, bool hasUserBeenNotified = false)
        {
            // Returns early when already stopping, completed or mid-abort. This keeps the
            // both-sides abort below from bouncing back into this machine.
            if (!IsExecuting || _isAborting)
            {
                return;
            }

            _isAborting = true;

            // Write a message that includes the exception, if one was passed in
            string exceptionMessage = exception != null ? FormattableString.Invariant($" due to: {exception.Message}") : ".";
            _log.Warn(FormattableString.Invariant($"Device initialization aborted {exceptionMessage}"));

            // Exit any in process fitting before stopping the state machine.
            if (DeviceModel.IsInLiveFitting)
            {
                // do not reset to factory settings on an abort
                // do not reset connection to stop device
                // do not write on live fitting completion to stop writing to the device
                await DeviceModel.ExitLiveFittingAsync(false, false, false).ConfigureAwait(false);
            }
            else
            {
                // There is no reason to exit live fitting, but do set the initialization exception.
                DeviceModel.SetInitializationAborted(exception, false, hasUserBeenNotified);
            }

            // If requested, abort the other side in device fittings.
            if (abortBothSides && CommunicationsManager.FittingSide == FittingSide.Binaural)
            {
                // The other side's machine is aborted only if it is a wired one. The call is not
                // awaited and leaves abortBothSides false, so it never aborts this side in turn.
                if (ProgrammerStateMachine.DeviceStateMachines[Dormerex2Side.GetOtherSide()] is IWiredDeviceStateMachine otherMachine)
                {
                    _ = otherMachine.AbortFittingAsync(null, hasUserBeenNotified: hasUserBeenNotified);
                }
            }

            // Stop comes after the device-model cleanup, so the running state is cancelled only
            // once the fitting has been exited or marked aborted.
            Stop();

            // Cleared after Stop. IsExecuting is false by then, so later calls still return early.
            _isAborting = false;
        }

        /// <summary>
        /// Run the state machine.
        /// </summary>
        private void Run(IProFitWiredDeviceConnection connection, IFirmwareControl firmwareControl, bool isProgrammerRecovery, int millisecondsToDelayBeforeStarting = 0)
        {
            IWiredDeviceState nextState;

            // Picks the first state. A missing or closed connection starts from the disconnected
            // state during programmer recovery, from establishing a connection when a programmable
            // device is already known, or else from obtaining one. An open connection is
            // configured as it is.
            if (connection is null || connection.IsClosed)
            {
                if (isProgrammerRecovery)
                {
                    nextState = new WiredDeviceDisconnectedState(this, true, null);
                }
                else if (DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity.ProgrammableDevice != null)
                {
                    nextState = new EstablishWiredConnectionState(this);
                }
                else
                {
                    nextState = new GetWiredProgrammableDeviceIfNeededState(this);
                }
            }
            else
            {
                nextState = new WiredConfigureExistingConnectionState(this, connection, firmwareControl);
            }

            Task.Run(
                async () =>
                {
                    try
                    {
                        // Captured once so every state sees the same token. Stop cancels this
                        // source, and the finally block disposes it only after the loop ends.
                        var cancellationToken = _cancellationTokenSource.Token;

#pragma warning disable CA1806
                        // Delay before processing to give things enough time to get setup, such as ble driver reset requests.
                        if (millisecondsToDelayBeforeStarting > 0)
                        {
                            // A cancellation during this delay throws and skips the loop, but the
                            // finally block still marks completion.
                            await Task.Delay(millisecondsToDelayBeforeStarting, cancellationToken).ConfigureAwait(false);
                        }

                        while (nextState is not null)
                        {
                            CurrentState = nextState;
                            nextState = null;

                            // A write that an earlier state could not take is retried at each
                            // transition, when a delay state may now be current.
                            lock (_writeLock)
                            {
                                if (_writeNeeded)
                                {
                                    PerformWrite(false);
                                }
                            }

                            try
                            {
                                DateTime startedAt = DateTime.Now;

                                _log.Info(FormattableString.Invariant($"[{Side}] Executing state {CurrentState.GetType().Name}."));
                                IWiredDeviceState state = await CurrentState.EnterAsync(cancellationToken).ConfigureAwait(false);
                                nextState = state;

                                _log.Info(FormattableString.Invariant($"[{Side}] Executed state {CurrentState.GetType().Name} in {DateTime.Now - startedAt:h\\:m\\:ss\\.fffffff}."));

                                // Checked after the state returns, so a state that ignores the
                                // token still ends the chain instead of entering its successor.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    CurrentState = null;
                                    nextState = null;
                                    break;
                                }
                            }
                            catch (Exception exception)
                            {
                                // The exception is kept for UnhandledException rather than
                                // rethrown. The machine then finishes through the same completion
                                // path as a normal end.
                                _log.Error(FormattableString.Invariant($"Unhandled exception from {CurrentState}"), exception);
                                lock (_exceptionLock)
                                {
                                    _unhandledException = exception;
                                }

                                CurrentState = null;
                                break;
                            }
                        }
#pragma warning restore CA1806

                        // Unsubscribes before announcing completion, so later status changes no
                        // longer touch this machine's write flag.
                        if (DeviceModel != null)
                        {
                            DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatusChanged -=
                                InstrumentConnectionStatusProvider_InstrumentConnectionStatusChanged;
                        }

                        _log.Debug(FormattableString.Invariant($"State machine has completed on the {Side} side"));
                        try
                        {
                            OnCompleting?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception e)
                        {
                            // An untrapped exception from another assembly is not allowed propagate to the main application.
                            _log.Error(FormattableString.Invariant($"Unhandled exception from {nameof(OnCompleting)} subscriber"), e);
                        }
                    }
                    finally
                    {
                        // Runs on every exit path, including cancellation and exceptions, so
                        // waiters are always released. The event is set under the same lock
                        // WaitForFinished uses, so a waiter either sees _isCompleted or is woken
                        // by Set.
                        lock (_waitForCompleteLock)
                        {
                            _isCompleted = true;

                            _isCompleteEventHandle?.Set();
                            // From here on the token source is null. Stop reads it only under this
                            // lock after checking _isCompleted, and IsStopping reads it
                            // null-conditionally.
                            _cancellationTokenSource.Dispose();
                            _cancellationTokenSource = null;
                        }
                    }
                });
        }

        /// <summary>
        /// Wait for the state machine to finish operation.
        /// </summary>
        public void WaitForFinished()
        {
            lock (_waitForCompleteLock)
            {
                if (_isCompleted)
                {
                    return;
                }

                // Counts the waiters that share one event, so only the last one to wake disposes
                // it. For example, two waiters raise the count to 2, and whichever finishes second
                // drops it to 0 and releases the handle.
                _waitCount++;

                if (_isCompleteEventHandle == null)
                {
                    _isCompleteEventHandle = new ManualResetEvent(false);
                }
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

        #endregion
    }
}
