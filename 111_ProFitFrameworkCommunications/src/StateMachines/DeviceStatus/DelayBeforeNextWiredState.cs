/*
 * A wired device state that pauses until the device connection changes or another thread
 * interrupts it, then decides which state comes next. EnterAsync first runs the shared exit checks
 * in GetReturnValue, then waits on an async manual-reset event that either the
 * DeviceConnectionChanged handler or Interrupt sets. Interrupt and the end of EnterAsync take the
 * same lock, so once _hasCompleted is set, a late Interrupt returns false and cannot change
 * NextDeviceState.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using Nito.AsyncEx;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    public class DelayBeforeNextWiredState : WiredDeviceState
    {
        /// <summary>
        /// Set only by Interrupt; once true, GetReturnValue returns NextDeviceState ahead of every
        /// other check.
        /// </summary>
        private bool _hasBeenInterrupted;
        /// <summary>
        /// Set under _waitLock when EnterAsync stops waiting; after that, Interrupt refuses to
        /// change the outcome.
        /// </summary>
        private bool _hasCompleted;
        private readonly AsyncManualResetEvent _waitHandle = new AsyncManualResetEvent(false);
        private readonly object _waitLock = new object();

        public DelayBeforeNextWiredState(IWiredDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
            NextDeviceState = null;
        }

        /// <summary>
        /// Stays null unless Interrupt passes a replacement state, so an interrupt with no argument
        /// also yields null as the next state.
        /// </summary>
        public IWiredDeviceState NextDeviceState { get; private set; }

        public override async Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            if (GetReturnValue(cancellationToken, out IWiredDeviceState returnValue))
            {
                return returnValue;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // Reset before the interrupted check, so a Set from an Interrupt after it is kept.
            _waitHandle.Reset();
            lock (_waitLock)
            {
                if (_hasBeenInterrupted)
                {
                    return NextDeviceState;
                }
            }

            // The handler is attached after the checks; a connection change raised between them
            // and this line is not seen until the next event.
            DeviceModel.DeviceConnectionManager.DeviceConnectionChanged += OnConnectionChanged;
            await _waitHandle.WaitAsync(cancellationToken).ConfigureAwait(false);
            DeviceModel.DeviceConnectionManager.DeviceConnectionChanged -= OnConnectionChanged;

            lock (_waitLock)
            {
                _hasCompleted = true;
                // The checks run again after waking: an interrupt wins, then cancellation, then a
                // programmer that is not Ready, then a disconnected instrument. If none apply,
                // NextDeviceState is returned, and it is still null at that point because no
                // interrupt happened.
                return GetReturnValue(cancellationToken, out returnValue) ? returnValue : NextDeviceState;
            }
        }

        private void OnConnectionChanged(object sender, System.EventArgs e)
        {
            _waitHandle?.Set();
        }

        /// <summary>
        /// Order matters. An interrupted state whose token is also cancelled still returns the
        /// interrupt's replacement, and a disconnected instrument only yields
        /// WiredDeviceDisconnectedState when the programmer is Ready.
        /// </summary>
        private bool GetReturnValue(CancellationToken cancellationToken, out IWiredDeviceState state)
        {
            if (_hasBeenInterrupted)
            {
                state = NextDeviceState;
                return true;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                state = null;
                return true;
            }

            if (StateMachine.ProgrammerStateMachine.ProgrammerStatus != ProgrammerConnectionStatus.Ready)
            {
                state = null;
                return true;
            }

            if (DeviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected() == false)
            {
                state = new WiredDeviceDisconnectedState(StateMachine);
                return true;
            }

            state = null;
            return false;
        }

        /// <summary>
        /// Returns true when the interrupt took effect and false once EnterAsync has completed.
        /// </summary>
        public bool Interrupt(IWiredDeviceState replacementState = null)
        {
            lock (_waitLock)
            {
                if (!_hasCompleted)
                {
                    _hasBeenInterrupted = true;
                    NextDeviceState = replacementState;
                    _waitHandle?.Set();
                    return true;
                }

                return false;
            }
        }
    }
}
