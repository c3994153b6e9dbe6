using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.UserInterface;
using JetBrains.Annotations;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase
{
    /// <summary>
    /// This class is probably best described as working around the oxymoron of trying to abstract BLE capabilities across different BLE hardware that actually have distinctly
    /// different BLE capabilities/features.
    /// This class serves as the base user interface class for Noahlink Wireless (versions 1 and 2) and Noahlink Wireless Pro. The NoahlinkWirelessPro hardware does not have configurable LEDs
    /// (helidar and pro serve in place of such technology). Additionally the V1 Noahlink Wireless has configurable LEDs (left and right) that it controls individually, unaware of what the other is doing as well as unaware of the
    /// state of the connection to the hearing aids (anything connected or not via BLE currently). In order to work around this shortcoming, nibelung will manage LED states for devices to deduce what the best state for both LEDs is.
    /// The V1 hardware uses an LED that turns "green" for short moments when successful BLE communication occurs. V2 hardware does not have this notion of communication. Instead V2 hardware has LEDs that indicate a
    /// right, left, both, or neither physical connection state regardless of communication.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Programmers.IProgrammerUserInterface" />
    public abstract class NoahlinkWirelessUserInterfaceBase: IProgrammerUserInterface, IDisposable
    {
        private bool _disposed = false;
        /// <summary>
        /// The associations of sides with active connections are used to implement a custom Bluetooth user interface cadence on the Noahlink Wireless Device via the following algorithm:
        /// If only connected to a single side for example, the implementation will infer whether the disconnected side is still off. If not it will start blinking the state for the disconnected
        /// side and the device will act as if that is the programmer's state. If both sides are connected the implementation will idle blink both where either side would indicate some activity pattern (if there is any) and if
        /// neither side has any activity it will blink red (via quick successive no up left right no up left right pattern). When both sides are disconnected it will idle blink red.
        /// If code that uses this class calls <see cref="UpdateUserInterfaceStateAsync"/> with an override true after a period of this class automatically updating the state, said device might enter an
        /// unknown state (based on how <see cref="UpdateUserInterfaceStateAsync"/> was called). Suppose that the implementor of this user interface class decides to leave LEDs in an incorrect state
        /// after this event. In order to prevent this, the implementor must use the associate/masking methods as well as <see cref="ResetStateForSideAsync"/> to reintegrate the Noahlink Wireless device into the user interface automatic updates.
        /// </summary>
        private Dictionary<Side, ConnectionState> _sideAssociations = new Dictionary<Side, ConnectionState>();
        private bool _ignoreLeftUiStateChangesUnlessOverriddenOrFromDevice;
        private bool _ignoreRightUiStateChangesUnlessOverriddenOrFromDevice;
        protected readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly Task _endCommunicationLedStateAfterElapsedDurationTask;
        private readonly AsyncAutoResetEvent _wakeTaskRoutineSignal = new AsyncAutoResetEvent();
        private AsyncLock _connectionsAndLedStateLock = new AsyncLock();
        // keeping the below properties is being used to either evaluate leds not being updated on left or right, or to compare with what the client would have liked to have set, but instead was prevented.
        private ProgrammerLedPattern _leftPattern;
        private ProgrammerLedPattern _rightPattern;

        public NoahlinkWirelessUserInterfaceBase()
        {
            // The routine starts at construction and runs until Dispose cancels the token. It only
            // does work after a Communicating update sets the wake signal.
            _endCommunicationLedStateAfterElapsedDurationTask = Task.Run(EndCommunicationLedStateForConnectedDevicesAfterElapsedDurationTaskRoutineAsync);
        }

        private async Task EndCommunicationLedStateForConnectedDevicesAfterElapsedDurationTaskRoutineAsync()
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // the only way for this routine to not explode with exceptions is to sleep at the very beginning of the loop.
                    await _wakeTaskRoutineSignal.WaitAsync(_cancellationTokenSource.Token).ConfigureAwait(false);
                    var shouldReLoop = false;
                    do
                    {
                        // Each pass waits 2 seconds, then checks both sides. For example, if
                        // Communicating is set at t=0 and the signal wakes the routine at once,
                        // the first check runs at about t=2s. An elapsed time of exactly 2s is not
                        // greater than the threshold, so that side usually reverts on the next
                        // pass, at about t=4s.
                        await Task.Delay(TimeSpan.FromSeconds(2), _cancellationTokenSource.Token).ConfigureAwait(false);
                        using (await _connectionsAndLedStateLock.LockAsync().ConfigureAwait(false))
                        {
                            await EndCommunicatingLedStateForSideIfElapsedAsync(Side.Left).ConfigureAwait(false);
                            await EndCommunicatingLedStateForSideIfElapsedAsync(Side.Right).ConfigureAwait(false);
                            // determine if any sides have communicated (set a non-null timestamp)
                            shouldReLoop = _sideAssociations.Any(x => x.Value.LastCommunicatingUiUpdateTimestamp != null);
                        }
                    } while (shouldReLoop);
                }
                catch
                {
                    // Cancelling from Dispose makes WaitAsync or Delay throw, which ends the
                    // routine. Any other exception from the LED writes also ends it for good.
                    break;
                }
            }
        }

        public void MaskChangesToSideUntilOverriddenOrAssociatedWithConnection(Side sideToMask)
        {
            // This takes the lock synchronously, blocking the calling thread until the lock is
            // free.
            using (_connectionsAndLedStateLock.Lock())
            {
                // Removing the association stops all automatic updates for the side. The ignore
                // flag then blocks non-override client updates until an override or a new
                // automatic write clears it.
                _sideAssociations.Remove(sideToMask);
                if (sideToMask == Side.Left)
                {
                    _ignoreLeftUiStateChangesUnlessOverriddenOrFromDevice = true;
                }
                else if (sideToMask == Side.Right)
                {
                    _ignoreRightUiStateChangesUnlessOverriddenOrFromDevice = true;
                }
            }
        }

        public void RemoveConnectionAssociationWithAnySide(IDeviceConnection connection)
        {
            using (_connectionsAndLedStateLock.Lock())
            {
                // With no match, FirstOrDefault returns a default pair whose Value is null, so
                // nothing is removed. The LED pattern of the side is left as it was.
                var foundConnection = _sideAssociations.FirstOrDefault(x => x.Value.Connection == connection);
                if (foundConnection.Value != null)
                {
                    _sideAssociations.Remove(foundConnection.Key);
                }
            }
        }

        public async Task ResetStateForSideAsync(Side side, ProgrammerUiState? targetState = null)
        {
            using (await _connectionsAndLedStateLock.LockAsync().ConfigureAwait(false))
            {
                // Removing the association stops automatic updates for the side. The optional
                // target pattern is written as a client update, which clears the side's ignore
                // flag.
                _sideAssociations.Remove(side);
                if (targetState != null)
                {
                    await SetLedStateForSideAsync(side, GetNoahlinkWirelessLedPatternFromUiState(targetState.Value), false).ConfigureAwait(false);
                }
            }
        }

        public async Task<bool> TryAddOrUpdateConnectionAssociationWithSideAsync(IDeviceConnection connection, Side side, bool enableAutomaticUserInterfaceUpdatesForSide = false)
        {
            using (await _connectionsAndLedStateLock.LockAsync().ConfigureAwait(false))
            {
                // move an existing association of this connection to the new side, turning off the previous side if it was updated automatically
                var cachedState = _sideAssociations.FirstOrDefault(x => x.Value.Connection == connection);
                // FirstOrDefault on the dictionary yields a default pair when nothing matches.
                // This Key check is what detects that the connection is not yet associated with
                // any side.
                if (cachedState.Key != Side.Unknown)
                {
                    _sideAssociations.Remove(cachedState.Key);
                    // The flag must be read before the LED write below, because that write updates
                    // the flag.
                    var wasLastUpdateAutomatic = GetWasLastSidePatternUpdateAutomatic(cachedState.Key);
                    if (wasLastUpdateAutomatic)
                    {
                        // The old side is only switched off if it was last driven automatically. A
                        // pattern that a client set there is left alone.
                        await SetLedStateForSideAsync(cachedState.Key, ProgrammerLedPattern.Off, false).ConfigureAwait(false);
                    }
                }

                // This replaces any association the target side already had, even one for a
                // different connection.
                _sideAssociations[side] = new ConnectionState(connection)
                {
                    AutomaticUiUpdatesEnabled = enableAutomaticUserInterfaceUpdatesForSide
                };
                // The initial pattern is written as automatic whatever
                // enableAutomaticUserInterfaceUpdatesForSide is set to. A link that is not up
                // shows Error.
                if (!connection.IsConnected())
                {
                    await SetLedStateForSideAsync(side, ProgrammerLedPattern.Error, wasAutomaticUpdate: true).ConfigureAwait(false);
                }
                else
                {
                    await SetLedStateForSideAsync(side, ProgrammerLedPattern.Connected, wasAutomaticUpdate: true).ConfigureAwait(false);
                }

                // Every path that gets this far returns true.
                return true;
            }
        }

        public async Task<bool> TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(IDeviceConnection connection, ProgrammerUiState state)
        {
            using (await _connectionsAndLedStateLock.LockAsync().ConfigureAwait(false))
            {
                var connectionState = _sideAssociations.FirstOrDefault(x => x.Value.Connection == connection);
                // No association, or one with automatic updates off, leaves the LEDs untouched and
                // returns false.
                if (connectionState.Value?.AutomaticUiUpdatesEnabled == true)
                {
                    await SetLedStateForSideAsync(connectionState.Key, GetNoahlinkWirelessLedPatternFromUiState(state), wasAutomaticUpdate: true).ConfigureAwait(false);
                    if (state == ProgrammerUiState.Communicating)
                    {
                        // The timestamp is stamped after the LED write. The background routine
                        // holds the same lock, so it cannot see the Communicating pattern without
                        // the timestamp.
                        connectionState.Value.LastCommunicatingUiUpdateTimestamp = DateTimeOffset.UtcNow;
                        _wakeTaskRoutineSignal.Set();
                    }

                    return true;
                }

                return false;
            }
        }

        public async Task UpdateUserInterfaceStateAsync(ProgrammerUiState? leftSide, ProgrammerUiState? rightSide, bool overrideAutomaticUpdates = false)
        {
            // Patterns are mapped before the lock is taken, so an unknown state throws before any
            // side is changed.
            ProgrammerLedPattern? leftLedPattern = null;
            ProgrammerLedPattern? rightLedPattern = null;
            if (rightSide.HasValue)
            {
                rightLedPattern = GetNoahlinkWirelessLedPatternFromUiState(rightSide.Value);
            }

            if (leftSide.HasValue)
            {
                leftLedPattern = GetNoahlinkWirelessLedPatternFromUiState(leftSide.Value);
            }

            using (await _connectionsAndLedStateLock.LockAsync().ConfigureAwait(false))
            {
                // for concurrency and atomicity, anything that takes automatic updates into account let's grab the lock now, that way we can freely override
                // without worrying about what threads changed the state from under us
                if (overrideAutomaticUpdates)
                {
                    // only when a particular LED pattern is updated/overridden wholly by client code (not inferred by connection state), only then stop all internal automatic user interface updates from touching
                    // that side's LEDs (user ISN'T allowed to disable automatic/inferred LED state changes provided by the connection state in the implementation, that behavior is always
                    // opt-out). This side STAYS previously set, and no other LEDs are touched unless subsequent calls for UI are made on the right or left side (not overridden,
                    // in that case only said side is protected from automatic changes).
                    if (leftSide.HasValue)
                    {
                        // An override clears the side's ignore flag and stops automatic updates
                        // and pending Communicating reverts for that side. Only sides given a
                        // value are affected.
                        _ignoreLeftUiStateChangesUnlessOverriddenOrFromDevice = false;
                        if (_sideAssociations.TryGetValue(Side.Left, out var state))
                        {
                            state.AutomaticUiUpdatesEnabled = false;
                            state.LastCommunicatingUiUpdateTimestamp = null;
                        }
                    }

                    if (rightSide.HasValue)
                    {
                        _ignoreRightUiStateChangesUnlessOverriddenOrFromDevice = false;
                        if (_sideAssociations.TryGetValue(Side.Right, out var state))
                        {
                            state.AutomaticUiUpdatesEnabled = false;
                            state.LastCommunicatingUiUpdateTimestamp = null;
                        }
                    }
                }

                // only honor state changes that aren't redundant for individual sides.
                if (leftLedPattern?.Equals(_leftPattern) == true)
                {
                    leftLedPattern = null;
                }

                if (rightLedPattern?.Equals(_rightPattern) == true)
                {
                    rightLedPattern = null;
                }

                // Without an override, a side that was last written automatically, or that has
                // been masked, keeps its current LED pattern.
                if (leftLedPattern.HasValue && !_ignoreLeftUiStateChangesUnlessOverriddenOrFromDevice)
                {
                    await SetLedStateForSideAsync(Side.Left, leftLedPattern.Value, wasAutomaticUpdate: false).ConfigureAwait(false);
                }

                if (rightLedPattern.HasValue && !_ignoreRightUiStateChangesUnlessOverriddenOrFromDevice)
                {
                    await SetLedStateForSideAsync(Side.Right, rightLedPattern.Value, wasAutomaticUpdate: false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Records who last wrote each side. After an automatic write the side's ignore flag
        /// becomes true, so non-override client updates for that side are skipped. After a client
        /// write the flag becomes false and any pending Communicating revert is cancelled. A null
        /// pattern leaves that side's flag and cached pattern unchanged.
        /// </summary>
        protected void UpdateTimestampOnSetLeds(ProgrammerLedPattern? left, ProgrammerLedPattern? right, bool wasAutomaticUpdate)
        {
            if (left != null && right != null)
            {
                _ignoreLeftUiStateChangesUnlessOverriddenOrFromDevice = _ignoreRightUiStateChangesUnlessOverriddenOrFromDevice = wasAutomaticUpdate;
                if (!wasAutomaticUpdate)
                {
                    if (_sideAssociations.TryGetValue(Side.Left, out var connection))
                    {
                        connection.LastCommunicatingUiUpdateTimestamp = null;
                    }

                    if (_sideAssociations.TryGetValue(Side.Right, out connection))
                    {
                        connection.LastCommunicatingUiUpdateTimestamp = null;
                    }
                }
            }
            else if (left != null)
            {
                _ignoreLeftUiStateChangesUnlessOverriddenOrFromDevice = wasAutomaticUpdate;
                if (!wasAutomaticUpdate && _sideAssociations.TryGetValue(Side.Left, out var connection))
                {
                    connection.LastCommunicatingUiUpdateTimestamp = null;
                }
            }
            else if (right != null)
            {
                _ignoreRightUiStateChangesUnlessOverriddenOrFromDevice = wasAutomaticUpdate;
                if (!wasAutomaticUpdate && _sideAssociations.TryGetValue(Side.Right, out var connection))
                {
                    connection.LastCommunicatingUiUpdateTimestamp = null;
                }
            }

            // The cached patterns let UpdateUserInterfaceStateAsync drop writes that would repeat
            // the current pattern.
            _leftPattern = left ?? _leftPattern;
            _rightPattern = right ?? _rightPattern;
        }

        private bool GetWasLastSidePatternUpdateAutomatic(Side side)
        {
            if (side == Side.Left)
            {
                return _ignoreLeftUiStateChangesUnlessOverriddenOrFromDevice;
            }

            // Any side other than Left or Right reports false.
            return side == Side.Right && _ignoreRightUiStateChangesUnlessOverriddenOrFromDevice;
        }

        protected abstract Task SetLedStateForSideAsync([NotNull] Side side, ProgrammerLedPattern programmerLedPattern, bool wasAutomaticUpdate);

        /// <summary>
        /// Any ProgrammerUiState value not listed here throws ArgumentOutOfRangeException.
        /// </summary>
        private static ProgrammerLedPattern GetNoahlinkWirelessLedPatternFromUiState(ProgrammerUiState state)
        {
            switch (state)
            {
                case ProgrammerUiState.Off:
                case ProgrammerUiState.Idle:
                    return ProgrammerLedPattern.Off;
                case ProgrammerUiState.Searching:
                    return ProgrammerLedPattern.SearchingForAids;
                case ProgrammerUiState.ControlConnected:
                    return ProgrammerLedPattern.ControlConnected;
                case ProgrammerUiState.Error:
                    return ProgrammerLedPattern.Error;
                case ProgrammerUiState.Connected:
                    return ProgrammerLedPattern.Connected;
                case ProgrammerUiState.Communicating:
                    return ProgrammerLedPattern.Communicating;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool displosing)
        {
            if (displosing && !_disposed)
            {
                // Order matters: cancel first, then wait for the routine to exit, and only then
                // dispose the token source the routine is still using.
                _cancellationTokenSource.Cancel();
                // This blocks until the routine exits. The routine needs the lock, so calling
                // Dispose while holding it would not return.
                _endCommunicationLedStateAfterElapsedDurationTask.AwaitSynchronously();
                _cancellationTokenSource.Dispose();
                _sideAssociations.Clear();
                _disposed = true;
            }
        }

        private async Task EndCommunicatingLedStateForSideIfElapsedAsync([NotNull] Side side)
        {
            if (_sideAssociations.TryGetValue(side, out var connection))
            {
                // The flag read here is true after an automatic write. When a client write has
                // taken the side over, the pending timestamp is dropped instead of reverting the
                // LED.
                if (!GetWasLastSidePatternUpdateAutomatic(side))
                {
                    connection.LastCommunicatingUiUpdateTimestamp = null;
                    return;
                }

                // A side whose link has dropped is not set back to Connected. Its pending
                // timestamp is simply discarded.
                if (!connection.Connection.IsConnected())
                {
                    connection.LastCommunicatingUiUpdateTimestamp = null;
                    return;
                }

                // A null timestamp gives a null difference, and a comparison with null is false.
                // So a side with no pending Communicating state is never reset here.
                var timespanSinceLastUpdated = DateTimeOffset.UtcNow - connection.LastCommunicatingUiUpdateTimestamp;
                if (timespanSinceLastUpdated > TimeSpan.FromSeconds(2))
                {
                    await SetLedStateForSideAsync(side, ProgrammerLedPattern.Connected, wasAutomaticUpdate: true).ConfigureAwait(false);
                    // set to null such that we know we set this significantly earlier than last communicating timestamp, and so we didnt' for some reason set to Idle when last communicating when not necessary.
                    connection.LastCommunicatingUiUpdateTimestamp = null;
                }
            }
        }

        /// <summary>
        /// Per-side association state. The timestamp is non-null only while a Communicating pattern
        /// is waiting to be reverted to Connected.
        /// </summary>
        protected class ConnectionState
        {
            public IDeviceConnection Connection { get; }
            public bool AutomaticUiUpdatesEnabled { get; set; }
            public DateTimeOffset? LastCommunicatingUiUpdateTimestamp { get; set; }

            public ConnectionState(IDeviceConnection connection)
            {
                Connection = connection;
            }
        }
    }
}
