/*
 * Drives a programmer's connection life cycle as a chain of ProgrammerState objects run on a
 * background task, and owns the per-side device state machines. The constructor sets status to
 * NotConnected and calls Run. Run starts from either the remote-fitting initial state or
 * ConnectToProgrammerState and keeps calling EnterAsync with the shared token until a state
 * returns null, cancellation is seen or a state throws. When the loop ends, it stops the device
 * state machines, marks completion under _waitForCompleteLock, wakes WaitForFinished callers and
 * disposes the token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.Remote.Programmer;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using Nito.AsyncEx;
using ProFit.Framework.Communications.CommunicationsManagers;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines.DeviceStatus;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public class ProgrammerStateMachine
    {
        public ICloudRemoteSessionConnectionManager RemoteSessionConnectionManager { get; }

        private readonly IProgrammerStatusUpdater _statusUpdater;
        /// <summary>
        /// Holds at most one device state machine per side; it is replaced on create and cleared to
        /// null when a machine reports completing.
        /// </summary>
        private readonly IPair<IDeviceStateMachine> _deviceStateMachines = new Pair<IDeviceStateMachine>();
        private readonly object _deviceStateMachineCreationLock = new object();
        private readonly object _exceptionLock = new object();
        /// <summary>
        /// Shared by every state through EnterAsync; set to null after the loop finishes, which is
        /// why IsExecuting tests it with a null-conditional.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly object _waitForCompleteLock = new object();
        private ProgrammerState _currentState;
        private bool _isCompleted;
        private ProgrammerConnectionStatus _programmerStatus;
        /// <summary>
        /// Created by the first WaitForFinished caller and disposed by the last one to wake, with
        /// _waitCount tracking how many are waiting.
        /// </summary>
        private ManualResetEvent _isCompleteEventHandle;
        private int _waitCount;

        public ProgrammerStateMachine(IProgrammerModel progModel,
            CommunicationsManager communicationsManager,
            IProgrammerStatusUpdater statusUpdater,
            ICommunicationsUI communicationsUi,
            ICloudRemoteSessionConnectionManager remoteSessionConnectionManager)
        {
            _statusUpdater = statusUpdater;
            ProgrammerModel = progModel;
            CommunicationsManager = communicationsManager;
            CommunicationsUI = communicationsUi;

            // The remote session connection manager is required only for remote-fitting
            // programmers; for other programmers it may be null.
            if (progModel.IsZenrovioRemoteFittingProgrammer)
            {
                remoteSessionConnectionManager.ThrowIfNull(nameof(remoteSessionConnectionManager));
            }
            RemoteSessionConnectionManager = remoteSessionConnectionManager;

            IsWireless = ProgrammerModel.IsProgrammerWireless;

            ProgrammerStatus = ProgrammerConnectionStatus.NotConnected;

            _isCompleted = false;

            // Status and IsWireless are set before this call because the first state runs on the
            // background task as soon as Run starts.
            Run();
        }

        public IProgrammerModel ProgrammerModel { get; }

        public ICommunicationsManager CommunicationsManager { get; }

        public ICommunicationsUI CommunicationsUI { get; }

        public bool IsWireless { get; }

        public bool IsExecuting
        {
            get
            {
                lock (_waitForCompleteLock)
                {
                    // False once the loop has finished, and also as soon as Stop has requested
                    // cancellation, even while the current state is still running.
                    return !_isCompleted && _cancellationTokenSource?.IsCancellationRequested == false;
                }
            }
        }

        public ProgrammerConnectionStatus ProgrammerStatus
        {
            get { return _programmerStatus; }
            // The updater is called only on a real change, so setting Connecting twice in a row
            // reports it once.
            internal set
            {
                if (value != _programmerStatus)
                {
                    _programmerStatus = value;
                    _statusUpdater.UpdateProgrammerConnectionStatus(ProgrammerModel.ProgrammerInformation, ProgrammerStatus);
                }
            }
        }

        public IDeviceModel GetDeviceModel(Side side)
        {
            return ProgrammerModel.DeviceModels[side];
        }

        public IReadOnlyPair<IDeviceStateMachine> DeviceStateMachines => _deviceStateMachines;

        public void CreateWirelessDeviceStateMachine(Side side, bool attemptingRecovery, AsyncCountdownEvent devicePairingCountdownEvent = null)
        {
            lock (_deviceStateMachineCreationLock)
            {
                var stateMachine = new WirelessDeviceStateMachine(ProgrammerModel, CommunicationsManager, CommunicationsUI, this, GetDeviceModel(side),
                    devicePairingCountdownEvent, attemptingRecovery);

                // Replaces whatever was stored for this side; the completing handler clears the
                // slot only if it still holds this instance.
                _deviceStateMachines[side] = stateMachine;

                stateMachine.OnCompleting += OnDeviceStateMachineCompleting;
            }
        }

        public void CreateWiredDeviceStateMachine(Side side, IProFitWiredDeviceConnection connection,
            IFirmwareControl firmwareControl, bool attemptingRecovery)
        {
            lock (_deviceStateMachineCreationLock)
            {
                var stateMachine = new WiredDeviceStateMachine(ProgrammerModel, CommunicationsManager, CommunicationsUI, this, GetDeviceModel(side) as IWiredDeviceModel,
                                            connection, firmwareControl, attemptingRecovery);
                _deviceStateMachines[side] = stateMachine;

                stateMachine.OnCompleting += OnDeviceStateMachineCompleting;
            }
        }

        public void CreateDeviceStateMachineForRemoteFitting(Side side)
        {
            lock (_deviceStateMachineCreationLock)
            {
                var stateMachine = new WirelessDeviceStateMachine(ProgrammerModel, CommunicationsManager, CommunicationsUI, this, GetDeviceModel(side));
                _deviceStateMachines[side] = stateMachine;

                stateMachine.OnCompleting += OnDeviceStateMachineCompleting;
            }
        }

        public void StopDeviceStateMachines()
        {
            // Can't be within the lock otherwise the stop on one will wait to be able to use the create lock
            IDeviceStateMachine left, right;
            lock (_deviceStateMachineCreationLock)
            {
                left  = _deviceStateMachines.Left;
                left?.Stop();

                right = _deviceStateMachines.Right;
                right?.Stop();
            }

            // Waiting happens outside the lock on the references captured above, so the slots may
            // already be null or hold new machines by now.
            if (left != null)
            {
                left.WaitForFinished();
                left.OnCompleting -= OnDeviceStateMachineCompleting;
            }

            if (right != null)
            {
                right.WaitForFinished();
                right.OnCompleting -= OnDeviceStateMachineCompleting;
            }
        }

        /// <summary>
        /// Clears whichever side slot still holds the completing machine; the ReferenceEquals check
        /// leaves a slot alone if a newer machine was already created for that side.
        /// </summary>
        private void OnDeviceStateMachineCompleting(object completedStateMachine, EventArgs e)
        {
            foreach (var side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
            {
                lock (_deviceStateMachineCreationLock)
                {
                    if (ReferenceEquals(_deviceStateMachines[side], completedStateMachine))
                    {
                        _deviceStateMachines[side] = null;
                    }
                }
            }
        }


        public Exception UnhandledException { get; private set; }

        /// <summary>
        /// Does nothing after completion, when the token source has been disposed; otherwise
        /// cancellation reaches the running state, and the loop exits after that state returns.
        /// </summary>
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

        private void Run()
        {
            ProgrammerState nextState;
            if (ProgrammerModel.IsZenrovioRemoteFittingProgrammer)
            {
                nextState = new State_Machines.Programmer_Status.States.Remote.WaitForInitialRemoteProgrammerConnectionState(this);
            }
            else
            {
                nextState = new ConnectToProgrammerState(this, false);
            }

            Task.Run(async () =>
            {
                try
                {
                    // For example, ConnectToProgrammerState returns
                    // DelayBeforePingProgrammerState, which returns GetProgrammerStatusState,
                    // which loops back to the delay while the programmer answers.
                    while (nextState != null)
                    {
                        _currentState = nextState;
                        nextState = null;

                        try
                        {
                            nextState = await _currentState.EnterAsync(_cancellationTokenSource.Token).ConfigureAwait(false);

                            // A next state returned after cancellation is discarded here, so no
                            // further state is entered once Stop is called.
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                _currentState = null;
                                nextState = null;
                                break;
                            }
                        }
                        catch (Exception unhandledException)
                        {
                            // Any exception escaping a state ends the loop and is kept for readers
                            // of UnhandledException.
                            lock (_exceptionLock)
                            {
                                UnhandledException = unhandledException;
                            }

                            nextState = null;
                            break;
                        }
                    }

                    // Device machines are stopped on every loop exit that reaches this line,
                    // including cancellation and a caught state exception.
                    StopDeviceStateMachines();
                }
                finally
                {
                    // The finally block marks completion even if StopDeviceStateMachines throws,
                    // so WaitForFinished callers are still released.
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

        /// <summary>
        /// Returns at once if already completed; otherwise all callers share one event counted in
        /// _waitCount, and the last caller to wake disposes it. For example, two waiters raise the
        /// count to 2, Set wakes both, the first decrements it to 1 and the second to 0 and
        /// disposes the event.
        /// </summary>
        internal void WaitForFinished()
        {
            lock (_waitForCompleteLock)
            {
                if (_isCompleted)
                {
                    return;
                }

                _waitCount++;

                // This will only be accessed within this lock and always be valid
                if (_isCompleteEventHandle == null)
                {
                    _isCompleteEventHandle = new ManualResetEvent(false);
                }
            }

            // Read outside the lock; it cannot be disposed while this caller is still counted in
            // _waitCount.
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
    }
}
