/*
 * Tracks, per side, whether a bound live instrument can use a user control demo mode, runs enter
 * and leave tasks for it through the communications task runner, and, while a side is in demo
 * mode, turns that device's local UI events into gesture and extended press events.
 * BindToInstrument must run for each side before entering, as it sets the support flag and stores
 * the device's event provider. Entering runs on all supported sides at once and rolls back the
 * sides that entered if any did not. A connection status change on one side takes the other side
 * out as well.
 */
namespace ProFit.Application.FittingLogicCore.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;

    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    using ProFit.Framework.Communications;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Communications.TasksAndTaskRunner;
    using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.UserControls;

    public class UserControlDemoManager
    {
        private IPair<IFittingInstrument> _fittingInstruments;

        /// <summary>
        /// Set per side by BindToInstrument; the sides flagged here are the ones that must all be
        /// in demo mode for IsInDemoMode to be true.
        /// </summary>
        private IPair<bool> _supportsDemoMode;
        
        /// <summary>
        /// Set only after a successful enter task, cleared when a leave task ends or the side's
        /// connection status changes.
        /// </summary>
        private IPair<bool> _isInDemoMode;

        /// <summary>
        /// Stored only for supported sides; its LocalUiEventActivated handler is attached only
        /// while that side is in demo mode.
        /// </summary>
        private IPair<IEventNotificationEventProvider> _eventProviders;

        private ICommunicationsTaskRunner _taskRunner;

        public UserControlDemoManager(ICommunicationsTaskRunner taskRunner)
        {
            _fittingInstruments = new Pair<IFittingInstrument>();
            _isInDemoMode = new Pair<bool>();
            _supportsDemoMode = new Pair<bool>();
            _eventProviders = new Pair<IEventNotificationEventProvider>();
            // A null runner makes every side unsupported in BindToInstrument.
            _taskRunner = taskRunner;
        }

        public void BindToInstrument(IFittingInstrument fittingInstrument)
        {
            fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
            var side = fittingInstrument.Side;

            _fittingInstruments[side] = fittingInstrument;

            IDeviceModel deviceModel = fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(fittingInstrument.Side);
            // All five checks must pass; for example a live instrument with a CROS device, or one
            // from a non-live source, is flagged unsupported and gets no subscriptions.
            _supportsDemoMode[side] = _taskRunner != null
                                   && fittingInstrument.VirtualHearingAid != null
                                   && fittingInstrument.Source == FittingInstrumentSource.Live
                                   && fittingInstrument.CrosDeviceType == CrosDeviceType.None
                                   && TaskEnterUserControlDemoMode.SupportsUserControlDemoMode(deviceModel);

            if (_supportsDemoMode[side])
            {
                // The connection handler is attached at bind time, but UI events are subscribed
                // only once entering succeeds.
                fittingInstrument.InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectionStatusChanged;
                _eventProviders[side] = deviceModel.EventNotificationEventProvider;
            }
        }

        public void UnbindFromInstruments()
        {
            // Only sides whose support flag is set are visited.
            foreach (var side in ((IReadOnlyPair<bool>)_supportsDemoMode).SupportedSide.GetSingleDormerex2SideIterator())
            {
                UnbindFromSingleSide(side);
            }
        }

        private void UnbindFromSingleSide(Side side)
        {
            if (_eventProviders[side] != null)
            {
                _eventProviders[side].LocalUiEventActivated -= this.EventProvider_LocalUiEventActivated;
                _eventProviders[side] = null;
            }
            if (_fittingInstruments[side] != null)
            {
                _fittingInstruments[side].InstrumentConnectionStatusChanged -= this.FittingInstrument_InstrumentConnectionStatusChanged;
                _fittingInstruments[side] = null;
            }

            _supportsDemoMode[side] = false;
        }

        public bool SupportsUserControlDemoMode => _supportsDemoMode.Any();

        private async void FittingInstrument_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            // If this side has left demo mode on a status change, and it is not due to a restart to library mode, then 
            // the other side should leave demo mode as well, if it is currently in it.
            var changedSide = (sender as IFittingInstrument).Side;
            // A restart into library mode is excluded, so that status change keeps the side
            // flagged in demo mode; any other new status for a side in demo mode ends it.
            if (_isInDemoMode[changedSide] && e.NewStatus != InstrumentConnectionStatus.ConnectedLibraryMode)
            {
                // The flag and subscription are dropped locally without running a leave task on
                // this side.
                _isInDemoMode[changedSide] = false;
                if (_eventProviders[changedSide] != null)
                {
                    _eventProviders[changedSide].LocalUiEventActivated -= this.EventProvider_LocalUiEventActivated;
                }

                try
                {
                    // The other side, if still in demo mode, is taken out with a real leave task.
                    if (_isInDemoMode[changedSide.OtherSide()])
                    {
                        await LeaveUserControlDemoModeSingleSideAsync(changedSide.OtherSide()).ConfigureAwait(false);
                    }
                }
                finally
                {
                    // Raised in finally so listeners hear of the change even if leaving the other
                    // side throws.
                    IsInDemoModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Compares the side sets whose flags are true; for example with both sides supported and
        /// only Left in demo mode, Left differs from both sides and the result is false.
        /// </summary>
        public bool IsInDemoMode => ((IReadOnlyPair<bool>)_isInDemoMode).SupportedSide == ((IReadOnlyPair<bool>)_supportsDemoMode).SupportedSide;

        public event EventHandler IsInDemoModeChanged;
        
        public async Task EnterUserControlDemoModeAsync()
        {
            // Returns without raising an event when every supported side is already in demo mode.
            if (IsInDemoMode)
            {
                return;
            }

            if (!SupportsUserControlDemoMode)
            {
                throw new InvalidOperationException("User control demo mode is not supported for this fitting.");
            }

            try
            {
                var tasks = new List<Task>();
                foreach (var componentInstrument in ((IReadOnlyPair<IFittingInstrument>)_fittingInstruments).ViewFrom(((IReadOnlyPair<bool>)_supportsDemoMode).SupportedSide))
                {
                    // Enter tasks for the supported sides run concurrently and are awaited
                    // together below.
                    tasks.Add(EnterUserControlDemoModeSingleSideAsync(componentInstrument.Side));
                }

                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            finally
            {
                // This finally runs also when an enter task throws; the exception still propagates
                // after the rollback has been started.
                if (IsInDemoMode)
                {
                    IsInDemoModeChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // If entering demo mode on any side failed, leave demo mode for those who entered successfully.
                    foreach (var componentInstrument in ((IReadOnlyPair<IFittingInstrument>)_fittingInstruments).ViewFrom(((IReadOnlyPair<bool>)_isInDemoMode).SupportedSide))
                    {
                        // Leave tasks are started without being awaited, so rollback may finish
                        // after this method returns or throws.
                        LeaveUserControlDemoModeSingleSideAsync(componentInstrument.Side);
                    }
                }

            }
        }

        private async Task EnterUserControlDemoModeSingleSideAsync(Side singleSide)
        {
            var taskEnterUserControlDemoMode = new TaskEnterUserControlDemoMode(singleSide);
            var success = await _taskRunner.ExecuteTaskAsync(taskEnterUserControlDemoMode).ConfigureAwait(false);
            // A false result leaves the side out of demo mode, which then makes IsInDemoMode false
            // and triggers the rollback in the caller.
            if (success)
            {
                _eventProviders[singleSide].LocalUiEventActivated += EventProvider_LocalUiEventActivated;
                _isInDemoMode[singleSide] = true;
            }
        }

        public async Task LeaveUserControlDemoModeAsync()
        {
            if (!_isInDemoMode.Any())
            {
                return;
            }

            var tasks = new List<Task>();

            try
            {
                foreach (var componentInstrument in ((IReadOnlyPair<IFittingInstrument>)_fittingInstruments).ViewFrom(((IReadOnlyPair<bool>)_isInDemoMode).SupportedSide))
                {
                    tasks.Add(LeaveUserControlDemoModeSingleSideAsync(componentInstrument.Side));
                }

                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            finally
            {
                // Raised once all leave tasks have ended, whether they succeeded or threw.
                IsInDemoModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task LeaveUserControlDemoModeSingleSideAsync(Side singleSide)
        {
            var taskLeaveUserControlDemoMode = new TaskLeaveUserControlDemoMode(singleSide);
            try
            {
                // The task result is ignored; the side counts as out of demo mode either way.
                await _taskRunner.ExecuteTaskAsync(taskLeaveUserControlDemoMode).ConfigureAwait(false);
            }
            finally
            {
                // Run in finally so the handler is detached and the flag cleared even when the
                // leave task throws.
                _eventProviders[singleSide].LocalUiEventActivated -= this.EventProvider_LocalUiEventActivated;
                _isInDemoMode[singleSide] = false;
            }
        }

        public event EventHandler<GestureEventArgs> UserControlActivated;

        public event EventHandler<SideEventArgs> ExtendedPressReleased;

        private void EventProvider_LocalUiEventActivated(object sender, LocalUiEvents e)
        {
            var eventProvider = sender as IEventNotificationEventProvider;
            // The sender is mapped back to its side by comparing it with the stored providers; a
            // result that is undefined or not a single side drops the event.
            FittingSide fittingSide = this._eventProviders.GetTrueSide(ep => ep.Equals(eventProvider));
            if (fittingSide != FittingSide.Undefined && fittingSide.IsSingleSide())
            {
                // Both the extended press and its release are reported as ExtendedPressReleased
                // with the side.
                if (e == LocalUiEvents.ExtendedPress
                    || e == LocalUiEvents.ExtendedPressReleased)
                {
                    ExtendedPressReleased?.Invoke(this, new SideEventArgs(fittingSide));
                }
                else
                {
                    if (e.TryGetUserControlGesture(out UserControlGesture gesture))
                    {
                        UserControlActivated?.Invoke(this, new GestureEventArgs(fittingSide.ToSide(), gesture));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps device local UI events to user control gestures; master and slave variants of one event
    /// give the same gesture.
    /// </summary>
    public static class LocalUiEventExtensions
    {
        /// <summary>
        /// Converts a <see cref="LocalUiEvents"/> to a <see cref="UserControlGesture"/>
        /// </summary>
        [SuppressMessage(Justifications.Category.StyleCop.Naming, Justifications.StyleCop.Check.V3122, Justification = "The parameter gesture is internal but not a field. Camel case is preferred.")]
        public static bool TryGetUserControlGesture(this LocalUiEvents localUiEvents, out UserControlGesture gesture)
        {
            switch (localUiEvents)
            {
                case LocalUiEvents.ShortPressReleasedAfterExtendedPressMaster:
                case LocalUiEvents.ShortPressReleasedAfterExtendedPressSlave:
                    gesture = UserControlGesture.GestureShortPress;
                    return true;
                case LocalUiEvents.ExtendedPressReleasedAfterExtendedPressMaster:
                case LocalUiEvents.ExtendedPressReleasedAfterExtendedPressSlave:
                case LocalUiEvents.ExtendedPressReleasedAfterShortPressMaster:
                case LocalUiEvents.ExtendedPressReleasedAfterShortPressSlave:
                    gesture = UserControlGesture.GestureExtendedPress;
                    return true;
                case LocalUiEvents.RotateGestureClockwiseSlave:
                case LocalUiEvents.RotateGestureClockwise:
                case LocalUiEvents.RotateGestureCounterClockwise:
                    gesture = UserControlGesture.GestureRotate;
                    return true;
                case LocalUiEvents.Tap:
                    gesture = UserControlGesture.GestureTap;
                    return true;
                default:
                    // NOTE: gesture will get the uninitialized default value if false is returned. 
                    // This is handled in EventProvider_LocalUiEventActivated, where ExtendedPress
                    // as well as ExtendedPressReleased are considered before the event is being casted to
                    // UserControlActivated.
                    gesture = null;
                    return false;
            }
        }
    }

    /// <summary>
    /// Carries the side as a Side value, converted from the FittingSide found for the event
    /// provider.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public GestureEventArgs(Side side, UserControlGesture gesture)
        {
            this.Side = side;
            this.Gesture = gesture;
        }

        public Side Side { get; }

        public UserControlGesture Gesture { get; }
    }
}
