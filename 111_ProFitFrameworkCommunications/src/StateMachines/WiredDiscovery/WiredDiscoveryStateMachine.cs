using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.TasksAndTaskRunner;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
    /// <summary>
    /// Runs the wired discovery states for one side of one programmer on a background task until a
    /// state returns null or Stop cancels the run.
    /// </summary>
    public class WiredDiscoveryStateMachine : IWiredDiscoveryStateMachineWithDeviceData
    {
        /// <summary>
        /// _isCompleted, _cancellationTokenSource and _isCompleteEventHandle are read and written
        /// under _waitForCompleteLock.
        /// </summary>
        private bool _isCompleted;
        private readonly string _programmerName;
        private readonly ICategorizedLogger _logger;
        private Exception _unhandledException;
        private bool _aidIsDisconnected;
        private AsyncManualResetEvent _isCompleteEventHandle;
        private IProFitWiredDeviceConnection _currentConnection;
        /// <summary>
        /// Counts active waiters, so the shared completion event is cleared only after the last
        /// waiter leaves.
        /// </summary>
        private int _waitCount;

        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly object _exceptionLock = new object();
        private readonly object _disposeLock = new object();
        private readonly object _waitForCompleteLock = new object();

        /// <summary>
        /// 
        /// </summary>
        public IProgrammerModel ProgrammerModel { get; }

        /// <summary>
        /// 
        /// </summary>
        public ProgrammerStateMachine ProgrammerStateMachine { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Side Side { get; }

        /// <summary>
        /// 
        /// </summary>
        public IWiredCommunicationsManager CommunicationsManager { get; }

        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <value>
        /// The current state.
        /// </value>
        internal IWiredDiscoveryState CurrentState { get; private set; }

        /// <summary>
        /// Returns true if state machine is in execution.
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                lock (_waitForCompleteLock)
                {
                    // The token source becomes null once the run has finished, and null is then
                    // treated as not executing.
                    return !_isCompleted && _cancellationTokenSource?.IsCancellationRequested == false;
                }
            }
        }

        /// <summary>
        /// Occurs when [completed].
        /// </summary>
        public event EventHandler OnComplete;

        /// <summary>
        /// Gets the unhandled exception.
        /// </summary>
        /// <value>
        /// The unhandled exception.
        /// </value>
        public Exception UnhandledException => _unhandledException;

        #region Discovered Aid Data

        /// <summary>
        /// Gets or sets the current firmware control.
        /// </summary>
        /// <value>The current firmware control.</value>
        public IFirmwareControl CurrentFirmwareControl { get; set; }

        /// <summary>
        /// Gets or sets the current programmable device.
        /// </summary>
        /// <value>
        /// The current programmable device.
        /// </value>
        public IProgrammableDevice CurrentProgrammableDevice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the aid should be disposed when the state machine completes.
        /// </summary>
        private bool _disposeAidOnComplete;

        /// <summary>
        /// Gets or sets the current connection.
        /// </summary>
        /// <value>
        /// The current connection.
        /// </value>
        public IProFitWiredDeviceConnection CurrentConnection
        {
            get { return _currentConnection; }
            set
            {
                // Moves the drop handler from the old connection to the new one, so only the
                // current connection can flag a disconnect.
                if (_currentConnection != null)
                    _currentConnection.ConnectionDropped -= CurrentConnection_ConnectionDropped;

                _currentConnection = value;

                if (value != null)
                    _currentConnection.ConnectionDropped += CurrentConnection_ConnectionDropped;
            }
        }

        /// <summary>
        /// Called when [connection dropped].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CurrentConnection_ConnectionDropped(object sender, EventArgs e)
        {
            // This is read at the top of the run loop, which then switches to
            // DiscoveredAidDisconnectedState.
            _aidIsDisconnected = true;
        }

        /// <summary>
        /// Disposes the discovered aid data.
        /// </summary>
        public void DisposeDiscoveredAidData()
        {
            // The lock stops Stop and the run task's finally block from both disposing the same
            // resources at once.
            lock (_disposeLock)
            {
                CommunicationsManager.SetWiredAidDiscoveryData(Side, null);
                // Pending actions are cancelled before firmware control and the connection are
                // disposed.
                _currentConnection?.CancelPendingActions();

                if (CurrentFirmwareControl != null)
                {
                    try
                    {
                        // Exceptions during disposal are swallowed so that the rest of the cleanup
                        // still runs.
                        CurrentFirmwareControl.Dispose();
                    }
                    catch
                    {
                    }
                    CurrentFirmwareControl = null;
                }

                if (CurrentConnection != null)
                {
                    CurrentConnection.ConnectionDropped -= CurrentConnection_ConnectionDropped;

                    try
                    {
                        // The protocol is disposed before the connection that carries it.
                        CurrentConnection.Protocol?.Dispose();
                        CurrentConnection.Dispose();
                    }
                    catch
                    {
                    }
                    CurrentConnection = null;
                }

                if (CurrentProgrammableDevice != null)
                {
                    CurrentProgrammableDevice = null;
                }

                // Reset so that a later run does not start in the disconnected state.
                _aidIsDisconnected = false;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredDiscoveryStateMachine" /> class.
        /// </summary>
        /// <param name="progModel">The prog model.</param>
        /// <param name="communicationsManager">The communications manager.</param>
        /// <param name="progStateMachine">The progammer state machine.</param>
        /// <param name="side">The hearing aid side being searched for.</param>
        public WiredDiscoveryStateMachine(IProgrammerModel progModel, IWiredCommunicationsManager communicationsManager, ProgrammerStateMachine progStateMachine, Side side)
        {
            ProgrammerModel = progModel;
            ProgrammerStateMachine = progStateMachine;
            CommunicationsManager = communicationsManager;
            _programmerName = ProgrammerModel.ProgrammerInformation.DisplayName;
            _logger = Logger.Common().BindCategory(nameof(WiredDiscoveryStateMachine));
            Side = side;
            // Without a task runner the machine never runs and counts as completed, so waits
            // return at once.
            if (CommunicationsManager.TaskRunner != null)
            {
                Run();
            }
            else
            {
                _isCompleted = true;
                _logger.Warn(
                    FormattableString.Invariant($"Wired discovery state machine not started due to missing {nameof(ICommunicationsTaskRunner)}"));
            }
        }

        /// <summary>
        /// Stops the state machine.
        /// </summary>
        /// <param name="retainDiscoveredAidState">if set to <c>true</c> keeps the discovered aid state intact, otherwise discovered aid state will be disposed.</param>
        public void Stop(bool retainDiscoveredAidState)
        {
            _logger.Debug($"Stopping {_programmerName} on {Side} (retain state = {retainDiscoveredAidState}");
            bool isCompleted = false;
            lock (_waitForCompleteLock)
            {
                // When the machine has already finished, the cleanup has to happen here, because
                // the finally block in Run has already run.
                if (_isCompleted)
                {
                    isCompleted = !retainDiscoveredAidState;
                }
                else
                {
                    // When the machine is still running, the disposal choice is left to the run
                    // task's finally block, which reads it under the same lock.
                    _disposeAidOnComplete = !retainDiscoveredAidState;
                    _cancellationTokenSource.Cancel();
                }
            }

            // if state machine is not running now then we can clear the state here
            if (isCompleted)
            {
                DisposeDiscoveredAidData();
            }
        }

        /// <summary>
        /// Runs the SM within a Task.
        /// </summary>
        private void Run()
        {
            Task.Run(async () =>
             {
                 // Our initial state
                 IWiredDiscoveryState nextState = new DetectWiredDeviceState(this);

                 try
                 {
                     var cancellationToken = _cancellationTokenSource.Token;

                     // Discovery Data
                     CommunicationsManager.SetWiredAidDiscoveryData(Side, null);

                     _logger.Debug($"Starting {_programmerName} on {Side}");

                     // A fixed start-up pause. It ignores cancellation, so even a stop issued
                     // right away still waits for it.
                     await Task.Delay(250, CancellationToken.None).ConfigureAwait(false);

                     // Run until we have no new state to transition to, or we're canceled
                     while (nextState != null && !cancellationToken.IsCancellationRequested)
                     {
                         // A dropped connection overrides whatever state was returned, so cleanup
                         // after a disconnect takes priority.
                         var stateToEnter = _aidIsDisconnected
                             ? new DiscoveredAidDisconnectedState(this)
                             : nextState;

                         CurrentState = stateToEnter;

                         try
                         {
                             nextState = await CurrentState.EnterAsync(cancellationToken).ConfigureAwait(false);
                             // A state may return after cancellation instead of throwing; the
                             // result is thrown away and the loop exits.
                             if (cancellationToken.IsCancellationRequested)
                             {
                                 CurrentState = null;
                                 return;
                             }
                         }
                         catch (TaskCanceledException)
                         {
                             return;
                         }
                         catch (Exception ex)
                         {
                             _logger.Error(FormattableString.Invariant($"Unhandled exception from {CurrentState} for {_programmerName}"), ex);
                             // The exception is kept for UnhandledException, and the machine then
                             // stops.
                             lock (_exceptionLock)
                             {
                                 _unhandledException = ex;
                             }

                             CurrentState = null;

                             return;
                         }
                     }
                 }
                 finally
                 {
                     CurrentState = null;

                     var disposeAidOnComplete = false;

                     // block any waits/cancels until we are done cleaning up
                     lock (_waitForCompleteLock)
                     {
                         // Marking the machine completed, signalling the event and dropping the
                         // token source happen together under the lock, so a Stop either cancels
                         // the live run or sees completion and disposes the data itself.
                         disposeAidOnComplete = _disposeAidOnComplete;
                         _isCompleted = true;

                         _isCompleteEventHandle?.Set();
                         _cancellationTokenSource.Dispose();
                         _cancellationTokenSource = null;
                     }

                     if (disposeAidOnComplete)
                     {
                         DisposeDiscoveredAidData();
                     }

                     _logger.Debug($"Exiting {_programmerName} on {Side}");

                     // Signal that we were canceled
                     OnComplete?.Invoke(this, EventArgs.Empty);
                 }
             });
        }

        /// <summary>
        /// wait for state machine to complete.
        /// </summary>
        /// <remarks>
        /// This method is not thread safe.
        /// </remarks>
        public void WaitForFinished()
        {
            // Returns straight away if the machine has already finished; otherwise it registers as
            // a waiter.
            if (TryGetCanSkipWaitElseRetrieveEventToWaitOn(out var canWaitInstance))
            {
                return;
            }

            // This blocks the calling thread until the run task sets the event.
            canWaitInstance.Wait();

            RemoveWaiterAndClearHandleFieldIfLastOne();
        }

        /// <summary>
        /// wait for state machine to complete.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// This method is thread safe and will block async flow until action completes.
        /// </remarks>
        public async Task WaitForFinishedAsync(CancellationToken cancellationToken = default)
        {
            if (TryGetCanSkipWaitElseRetrieveEventToWaitOn(out var canWaitEvent))
            {
                return;
            }

            try
            {
                await canWaitEvent.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Runs even when the wait is cancelled, so the waiter count stays balanced.
                RemoveWaiterAndClearHandleFieldIfLastOne();
            }
        }

        /// <summary>
        /// Determines whether this instance [can skip wait].
        /// </summary>
        /// <param name="instanceToWaitOn">In/Out: Sets AsyncManualResetEvent to event to wait on if ready value is false</param>
        /// <returns>
        ///   <c>True</c> if [can skip wait]; <c>False</c> otherwise.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetCanSkipWaitElseRetrieveEventToWaitOn(out AsyncManualResetEvent instanceToWaitOn)
        {
            // initial with null
            instanceToWaitOn = null;

            lock (_waitForCompleteLock)
            {
                // check/set responsibility to manager wait handle status mgt
                if (!_isCompleted)
                {
                    _waitCount++;
                    // One event is shared by all concurrent waiters. It is created on demand and
                    // is set by the run task when it completes.
                    instanceToWaitOn = _isCompleteEventHandle ?? (_isCompleteEventHandle = new AsyncManualResetEvent());
                }

                return _isCompleted;
            }
        }

        /// <summary>
        /// Removes the waiter after wait but before completing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RemoveWaiterAndClearHandleFieldIfLastOne()
        {
            lock (_waitForCompleteLock)
            {
                _waitCount--;
                if (_waitCount == 0)
                {
                    // After the last waiter leaves, the event is released; the next waiter while
                    // the machine is still running creates a new one.
                    _isCompleteEventHandle = null;
                }
            }
        }
    }
}
