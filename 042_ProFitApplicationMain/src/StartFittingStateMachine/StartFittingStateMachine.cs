using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.Main.StartFittingStateMachine.States;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.RemoteDeviceConnection;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    /// <summary>
    ///     The state machine that handles starting a new fitting.
    /// </summary>
    /// <remarks>
    ///     It's common for state machine implementations to use an enum for the state variable, however this class
    ///     took a different approach. This class uses an interface type for the state (<see cref="_currentState" />) and
    ///     the transitions are handled asynchronously by implementations of <see cref="StartFittingStateBase.EnterAsync" />
    ///     base implementations.
    ///     The state machine should be set to its starting state when it is 'started', and each subsequent state
    ///     should implement the transition to the next state as before.
    ///     This enables code in both this class and the state classes to check the type of the current state if needed.
    ///     e.g. <c>if (_currentState is MyStartFittingState) { [DoStuff...] }</c>
    /// </remarks>
    public class StartFittingStateMachine
        : IStartFittingStateMachine, IFittingSideAccess, IFittingTypeAccess
            , IStateMachineContinuationScheduler, IStartFittingAidsAccess, IDisposable
    {
        /// <summary>
        /// The state the state machine is currently in.
        /// </summary>
        private StartFittingStateBase? _currentState;

        private readonly PRINOZO.Common.Logging.Logger _log
            = PRINOZO.Common.Logging.Logger.Common();

        /// <summary>
        /// Provides logging for unexpected states.
        /// </summary>
        private readonly IBasicLog
            _logger = BasicLogManager.GetLogger<StartFittingStateMachine>();

        /// <summary>
        /// Holds various flags that help determine which process should be followed
        /// </summary>
        public HashSet<StartFittingStateSignals> Flags { get; } = [];

        public bool IsRunning { get; private set; } = true;

        /// <summary>
        /// The current cancel status of the state machine.
        /// </summary>
        public CancelStatus CancelStatus { get; private set; }

        /// <summary>
        /// Provides a lock object for synchronizing state
        /// </summary>
        private object StateLock { get; } = new();

        /// <summary>
        /// An object to store the retrieved component data.
        /// </summary>
        public SessionSaveModel InitialSessionSaveModel { get; set; }

        /// <summary>
        /// Creates a StartFittingStateMachine object.
        /// </summary>
        /// <param name="programmerModel">The current programmer model.</param>
        /// <param name="communicationsManager">The current communications manager.</param>
        /// <param name="communicationsUI">The current communications UI.</param>
        /// <param name="beginInvoke">An object that can begin invoking delegates (presumably a WPF UI thread).</param>
        /// <param name="startFittingAids">Information about fitting aids to be fit, and their sides.</param>
        /// <param name="fittingType">The fitting type to perform.</param>
        /// <param name="selectedSession">The session to associate with the start fitting state machine.</param>
        /// <param name="continuationFromFittingType">The fitting type being continued from, if any.</param>
        public StartFittingStateMachine(
            IProgrammerModel programmerModel,
            ICommunicationsManager communicationsManager,
            ICommunicationsUI communicationsUI,
            IBeginInvoke beginInvoke,
            IReadOnlyPair<IStartFittingAid> startFittingAids,
            FittingType fittingType,
            IOfficeSystemFittingSession selectedSession,
            FittingType? continuationFromFittingType)
        {
            // A session is only required for these two fitting types; other types may pass null,
            // which the later null-conditional access allows for.
            if (fittingType == FittingType.NewSession ||
                fittingType == FittingType.Simulation)
            {
                // Throws before any event subscription or masking, so a bad argument leaves no
                // handler attached to the communications manager.
                selectedSession.ThrowIfNull(nameof(selectedSession));
            }

            this.CommunicationsUI = communicationsUI;
            ProgrammerModel = programmerModel;
            this.CommunicationsManager = communicationsManager;

            // Subscribed before Run starts so a shutdown that begins during the first state still
            // reaches Stop; Dispose removes this handler.
            this.CommunicationsManager.ShutdownStarted += this.CommunicationsManagerOnShutdownStarted;

            // Store the constructor values we'll use later.
            this.FittingSide = startFittingAids.SupportedSide;
            // Done before the aids are stored so that every reader of StartFittingAids sees the
            // other-side serial number already filled in.
            startFittingAids.PopulateOtherSideSerialNumber();
            this.StartFittingAids = startFittingAids;
            this.FittingType = fittingType;
            this.ContinuationFromFittingType = continuationFromFittingType;

            // Create the state factory.
            this.StateFactory = new StartFittingStateFactory(this, this, this, this, this);
            SelectedSession = selectedSession;


            // [User Voice 54156: Concurrent Masking]
            // More details here on why we need this.
            // This platform team (or someone else?) designed/implemented a feature to mask (if they're 
            // supported) updated settings from being applied to an HA until it's "overridden" by an 
            // action in the UI. The Wi-Fi programmer (for User Voice 54156) needed to make use of this 
            // feature, but we needed the state machine to be in the mix because the countless changes 
            // applied (automatically, with no user interaction) in the "firmware update stage".
            // Because we know this is a wired programmer, we can use an instance of the 
            // IProgrammerUserInterface from the programmer connection to mask updates here. We'll rely 
            // on the platform code that initializes the aids to "unmask" updates from being applied.
            // Also, we're explicitly masking updates _for the opposite side_ using the side value 
            // converted to PRINOZO.Common.ComponentFramework.Data.Side. This is necessary because the 
            // listener to this property, LiveFittingQueueProcessingDataCenter, will  need to listen to 
            // both changes to LeftHearingAid and RightHearingAid with respect to the value of the 
            // MaskChangesToSideUntilOverriddenOrAssociatedWithConnection for the respective sides. This 
            // allows us to keep the UI updated.

            var uif = ((PRINOZO.Common.ComponentFramework.IComponentContainer)ProgrammerModel.ProgrammerConnection)
                ?.GetComponent<PRINOZO.FCP.Programmers.IProgrammerUserInterface>();

            // Only one side is ever masked: the side left out of a single-sided fitting. When both
            // sides are fit neither branch runs, and nothing is masked.
            if (uif != null)
            {
                if (!this.FittingSide.IsSideIncluded(FittingSide.Left))
                {
                    uif.MaskChangesToSideUntilOverriddenOrAssociatedWithConnection(
                        FittingSide.Left.ToPrinozo());
                }
                else if (!this.FittingSide.IsSideIncluded(FittingSide.Right))
                {
                    uif.MaskChangesToSideUntilOverriddenOrAssociatedWithConnection(
                        FittingSide.Right.ToPrinozo());
                }
            }

            // Null when there is no selected session. Each fitting is fetched here in the
            // constructor, so the saved data is read once before the state machine runs.
            this.SourceSessionData = selectedSession?.Fittings.Convert<ISavedSessionHearingAidData>(
                fitting =>
            {
                fitting.Fetch();
                // The null-forgiving operator only silences the compiler; a fitting whose data is
                // not an IFittingStateSerializer makes the next line throw from the constructor.
                var data = (fitting.Data as IFittingStateSerializer)!;
                return new SavedSessionHearingAidData(
                    data.DeserializedMHAC,
                    data.DeserializedFirmwareVersion,
                    data.DeserializedRicCableSize);
            });
                

            // Run async private method to asynchronous workflow.
            this.Run(beginInvoke);
        }

        /// <summary>
        ///  Handler that is called when the communications manager is beginning to shutdown.
        /// </summary>
        private void CommunicationsManagerOnShutdownStarted(object sender, EventArgs e)
        {
            // Runs on the thread that raises ShutdownStarted, so Stop takes StateLock rather than
            // touching state directly.
            this.Stop();
        }

        /// <summary>
        /// A legacy constructor used for a unit test project for this class.
        /// </summary>
        public StartFittingStateMachine(
            IProgrammerModel programmerModel,
            ICommunicationsManager communicationsManager,
            ICommunicationsUI communicationsUI,
            FittingSide fittingSide,
            IRemoteDevicesInformationProvider remoteDevicesInformationProvider,
            FittingType fittingType,
            IBeginInvoke beginInvoke)
        {
            // Leaves StartFittingAids, SelectedSession and SourceSessionData unset, so states that
            // read them cannot run from this constructor.
            this.CommunicationsUI = communicationsUI;
            this.CommunicationsManager = communicationsManager;
            this.CommunicationsManager.ShutdownStarted += this.CommunicationsManagerOnShutdownStarted;
            ProgrammerModel = programmerModel;
            this.FittingSide = fittingSide;
            this.RemoteDevicesInformationProvider = remoteDevicesInformationProvider;
            this.FittingType = fittingType;

            // Create the state factory.
            this.StateFactory = new StartFittingStateFactory(this, this, this, this, this);

            // Run async private method to asynchronous workflow.
            this.Run(beginInvoke);
        }

        /// <summary>
        /// Provides the worker logic for transitioning into and traversing the process stages.
        /// </summary>
        private void Run(IBeginInvoke beginInvoke)
        {
            // Acquired on the calling thread before the work is queued, so navigation is blocked
            // at once; the using inside the delegate releases it only after the loop and the
            // continuation finish.
            var navBlockingContext =
                ProFitController.Instance.View.AcquireUIBlockingContext(
                    UIActionCategory.SessionLoadEvents,
                    false,
                    false);

            // Kickoff the state machine async task (not waiting for it to complete).
            beginInvoke.BeginInvoke(async () =>
            {
                using var _ = navBlockingContext;

                // Reported before the first state runs; Dispose resets it to None/None.
                this.CommunicationsManager.UpdateStartFittingState(this.FittingType, this.FittingSide);

                StartFittingStateBase? stateForEnter = new SetCursorState(this);
                // Every state returns the next state; returning null ends the loop once the
                // post-state checks have run. Stop and cancel are honoured only between states,
                // never during one.
                while (this.IsRunning)
                {
                    this._currentState = stateForEnter;

                    try
                    {
                        // Brings disconnected mode in line with current connection status before
                        // each state, so a state sees aids that dropped during the previous one.
                        foreach (var dm in this.ActiveDeviceModels)
                        {
                            if (dm.IsInLiveFitting)
                            {
                                if (dm.VirtualHearingAid != null)
                                {
                                    dm.SetDisconnectedModeBasedOnConnectionStatus();
                                }
                            }
                        }

                        // Marked Canceling under the lock so that TryCancel, which reads
                        // CancelStatus under the same lock, reports CancelInProgress and queues no
                        // second cancel.
                        lock (this.StateLock)
                        {
                            // Determine if the state machine is canceling
                            if (this._currentState is CancelFittingState)
                            {
                                this.CancelStatus = CancelStatus.Canceling;
                                this._log.Info(nameof(StartFittingStateMachine), "Canceling.");
                            }
                        }

                        var now = DateTime.Now;
                        this._log.Info(
                            nameof(StartFittingStateMachine),
                            FormattableString.Invariant($"Executing start fitting state {this._currentState.GetType().Name}."));

                        // ConfigureAwait(false) means the rest of the loop, including later
                        // states, may resume off the dispatcher thread.
                        stateForEnter = await this._currentState.EnterAsync().ConfigureAwait(false);

                        this._log.Info(
                            nameof(StartFittingStateMachine),
                            FormattableString.Invariant($"Executed start fitting state {this._currentState.GetType().Name} in {DateTime.Now - now:h\\:m\\:ss\\.fffffff}."));

                        lock (this.StateLock)
                        {
                            // Determine if the state machine have canceled
                            if (this._currentState is CancelFittingState)
                            {
                                this.CancelStatus = CancelStatus.Canceled;
                                this._log.Info(nameof(StartFittingStateMachine), "Canceled.");
                            }

                            // Stop takes priority over cancel: once stopping, any next state other
                            // than RestoreCursorState is replaced, and a pending cancel is not
                            // acted on.
                            if (this.IsStopping)
                            {
                                // Stop request received from state machine's caller.
                                if (this._currentState is not RestoreCursorState)
                                {
                                    // Discard any new desired next state, and transition to RestoreCursorState.
                                    // This will pass through the appropriate exit states on the way, and then stop the state machine.
                                    stateForEnter = new RestoreCursorState(this);
                                    this._log.Info(
                                        nameof(StartFittingStateMachine),
                                        "Stop request acknowledged.");
                                }
                            }
                            else if (this.CancelStatus == CancelStatus.CancelRequested && stateForEnter is not CancelFittingState)
                            {
                                // Cancel request received from state machine's caller.
                                stateForEnter = new CancelFittingState(this);
                                this._log.Info(
                                    nameof(StartFittingStateMachine),
                                    "Cancel request acknowledged.");
                            }

                            // Determine if the state machine is stopping
                            if (stateForEnter == null)
                            {
                                // Cleared under the lock so that Stop and TryCancel, after this,
                                // report the machine as already completed.
                                this.IsRunning = false;
                            }
                        }
                    }
                    catch (StartFittingCancelException)
                    {
                        // This is a catch of last resort for cancel exceptions that don't otherwise get handled.
                        // We catch it and transition to the CancelFittingState, which Unloads, performs no UI, and then transitions to
                        // RestoreCursorState, which restores the cursor and stops the state machine.
                        stateForEnter = new CancelFittingState(this);
                    }
                    catch (Exception e)
                    {
                        // Any other exception from a state ends in CancelFittingState, so the loop
                        // never exits straight from an error and always passes through the cancel
                        // and restore-cursor path.
                        this._log.Error(
                            nameof(StartFittingStateMachine),
                            $"Unhandled exception in {nameof(StartFittingStateMachine)} ({this._currentState.GetType().Name}).",
                            e);
                        var incompleteReadErrorDisplayed = false;
                        // The incomplete-read message is shown only for wireless programmers with
                        // an aid in live fitting; otherwise the global unhandled-exception handler
                        // runs.
                        if (this.CommunicationsManager.ProgrammerModel.IsProgrammerWireless &&
                            this.ActiveDeviceModels.Any(dm => dm.IsInLiveFitting))
                        {
                            // Selects the sides whose aid initialization succeeded; None means
                            // no side qualified, and the generic handler is used instead.
                            var fittingSide = this.ActiveDeviceModels.GetTrueSide(
                                (dm, side) => dm.HearingAidInitializationState == HearingAidInitializationState.Success);
                            if (fittingSide != FittingSide.None)
                            {
                                this._log.Error(
                                    nameof(StartFittingStateMachine),
                                    $"Displaying incomplete read error, likely due to unexpected aid disconnect while starting fitting (disconnected side: {fittingSide}; see preceding logged exception).");

                                // to terminate on exception, we want device to exit live fitting otherwise the device 
                                // will be stuck in live fitting mode due to application already setup and start fitting
                                // error page lose some of its effect
                                fittingSide.GetSingleSideIterator().ForEach(s => this.ActiveDeviceModels[s].ExitLiveFittingAsync(false, false, true));
                                // Both sides selected is reduced to the right side inside this
                                // call, which picks the wording.
                                StartFittingStateUtilities.DisplayTerminatingFittingDueToIncompleteReadError(this._currentState, fittingSide);
                                incompleteReadErrorDisplayed = true;
                            }
                        }

                        if (!incompleteReadErrorDisplayed)
                        {
                            UnhandledExceptionManager.Instance.HandleUnhandledException(e, nameof(this.Run));
                        }

                        // Clean-up steps have happened in the Unload methods in the states.
                        stateForEnter = new CancelFittingState(this);
                    }
                }

                this._log.Info(nameof(StartFittingStateMachine), "Completed.");

                // Take a copy of the delegate to clear the member so that it doesn't linger if there are exceptions from this point onwards.
                var continuation = this.ContinuationDelegate;
                this.ContinuationDelegate = null;

                try
                {
                    continuation?.Invoke();
                }
                catch (Exception ex)
                {
                    // Caught so that a failing continuation cannot escape the dispatcher callback;
                    // it is only logged.
                    this._logger.Error("Error invoking continuation callback", ex);
                }
            });
        }

        /// <summary>
        /// Attempts to cancel the state machine
        /// </summary>
        /// <returns>The result of the cancel.</returns>
        public CancelResult TryCancel()
        {
            lock (this.StateLock)
            {
                // The checks run in this order: an earlier request, a cancel in progress or a
                // completed cancel wins over the not-running check, so the result shows why
                // nothing was done.
                if (this.CancelStatus == CancelStatus.CancelRequested)
                {
                    this._log.Info(nameof(StartFittingStateMachine),
                        FormattableString.Invariant($"Cancel requested; ignoring because cancel already pending."));
                    return CancelResult.CancelPending;
                }

                if (this.CancelStatus == CancelStatus.Canceling)
                {
                    this._log.Info(nameof(StartFittingStateMachine),
                        FormattableString.Invariant($"Cancel requested; ignoring because already in progress."));
                    return CancelResult.CancelInProgress;
                }

                if (this.CancelStatus == CancelStatus.Canceled)
                {
                    this._log.Info(nameof(StartFittingStateMachine), "Cancel requested; ignoring because cancel already completed.");
                    return CancelResult.AlreadyCanceled;
                }

                if (!this.IsRunning)
                {
                    this._log.Info(nameof(StartFittingStateMachine), "Cancel requested; ignoring because state machine already completed.");
                    return CancelResult.AlreadyCompleted;
                }

                // Only sets the request; the loop turns it into CancelFittingState after the
                // current state returns, and OnStateMachineStopped lets that state finish early.
                this.CancelStatus = CancelStatus.CancelRequested;
                this._log.Info(nameof(StartFittingStateMachine), "Cancel requested.");

                var state = this._currentState;
                state?.OnStateMachineStopped();
                return CancelResult.CancelPending;
            }
        }

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public void Dispose()
        {
            // Resets the fitting state that Run reported and unsubscribes the shutdown handler; it
            // does not stop the loop.
            this.CommunicationsManager.UpdateStartFittingState(FittingType.None, FittingSide.None);
            this.CommunicationsManager.ShutdownStarted -= this.CommunicationsManagerOnShutdownStarted;
        }

        /// <summary>
        /// Stops the state machine.
        /// </summary>
        public void Stop()
        {
            lock (this.StateLock)
            {
                if (!this.IsRunning)
                {
                    this._log.Info(nameof(StartFittingStateMachine), "Stop requested, but already complete (not running).");
                    return;
                }

                if (this.IsStopping)
                {
                    this._log.Info(nameof(StartFittingStateMachine), "Stop requested, but already stopping.");
                    return;
                }

                // Only sets the flag; the loop sends the machine to RestoreCursorState after the
                // current state returns. Closing open dialogs lets a state waiting on one return.
                this.IsStopping = true;
                this._log.Info(nameof(StartFittingStateMachine), "Stop requested.");
                this._currentState?.OnStateMachineStopped();
                this.CommunicationsUI.CancelAllOpenFittingDialogs();
            }
        }

        /// <summary>
        /// Updates the fitting type - this will be called if the state machine loads a session
        /// so that the individual states and processes perform appropriately.
        /// </summary>
        /// <param name="newFittingType">Updated fitting type.</param>
        public void UpdateFittingType(FittingType newFittingType)
        {
            this._log.Debug(
                nameof(StartFittingStateMachine),
                    FormattableString.Invariant($"Updating fitting type from {this.FittingType} to {newFittingType}"));
            this.FittingType = newFittingType;
        }

        /// <summary>
        /// Updates the fitting side - this will be called when the state machine needs to load a single-sided
        /// session in which both sides were fit so that it initializes to fit both sides.
        /// </summary>
        /// <param name="newSide">Updated fitting side.</param>
        /// <param name="updateDeviceLiveFittingMode">Update device live fitting mode</param>
        /// <exception cref="ArgumentOutOfRangeException">The new side is unsupported.</exception>
        public async Task UpdateFittingSideAsync(FittingSide newSide, bool updateDeviceLiveFittingMode = true)
        {
            // Same side returns at once, with no log entry and no change to device live fitting
            // mode.
            if (this.FittingSide == newSide)
            {
                return;
            }

            // None and Unknown are rejected because ActiveDeviceModels and the side loops need a
            // real side.
            if (newSide == FittingSide.None || newSide == FittingSide.Undefined)
            {
                throw new ArgumentOutOfRangeException(nameof(newSide));
            }

            this._log.Info(
                nameof(StartFittingStateMachine),
                FormattableString.Invariant($"Changing fitting side from {this.FittingSide} to {newSide}"));

            this.FittingSide = newSide;

            if (updateDeviceLiveFittingMode)
            {
                foreach (var dm in this.ProgrammerModel.DeviceModels)
                {
                    // Exit is not awaited, so aids leaving live fitting may still be exiting when
                    // this method completes; entering is awaited one aid at a time.
                    if (!FittingSide.IsSideIncluded(dm.Side) && dm.IsInLiveFitting)
                    {
                        _ = dm.ExitLiveFittingAsync(false, false, true);
                    }
                    else if (FittingSide.IsSideIncluded(dm.Side) && !dm.IsInLiveFitting)
                    {
                        await dm.EnterLiveFittingAsync().ConfigureAwait(false);
                    }
                }
            }
        }

        public StateMachineContinuationDelegate? ContinuationDelegate { get; private set; }

        /// <inheritdoc/>
        public void ScheduleContinuation(StateMachineContinuationDelegate continuationDelegate)
        {
            // A second non-null delegate throws, while null is accepted and clears any scheduled
            // continuation.
            if (this.ContinuationDelegate != null && continuationDelegate != null)
            {
                throw new InvalidOperationException("Continuation request was already set.");
            }

            this.ContinuationDelegate = continuationDelegate;
        }

        /// <summary>
        /// Updates StartFittingAid instances with new information.
        /// </summary>
        /// <param name="newStartFittingAids">Information about fitting aids to be fit, and their sides.</param>
        public void UpdateStartFittingAids(IReadOnlyPair<IStartFittingAid> newStartFittingAids)
        {
            newStartFittingAids.PopulateOtherSideSerialNumber();
            this.StartFittingAids = newStartFittingAids;
        }

        // Exposed publicly (none of these need to be settable/gettable - they're all coming from constructor injection):
        // Device/Info objects:
        /// <summary>
        /// The user interface component of the communications manager.
        /// </summary>
        public ICommunicationsUI CommunicationsUI { get; }

        /// <summary>
        /// General information about the programmer and the program
        /// </summary>
        public IProgrammerModel ProgrammerModel { get; }

        /// <summary>
        /// Gets (read-only) the active device models.
        /// </summary>
        public IReadOnlyPair<IDeviceModel> ActiveDeviceModels
        {
            // Computed on every read from the current FittingSide, so it follows
            // UpdateFittingSideAsync without being cached.
            get { return this.ProgrammerModel.DeviceModels.ViewFrom(this.FittingSide); }
        }

        /// <summary>
        /// The communications manager being used.
        /// </summary>
        public ICommunicationsManager CommunicationsManager { get; }

        /// <summary>
        /// Gets the sides that are being fit.
        /// </summary>
        public FittingSide FittingSide { get; private set; }

        /// <summary>
        /// Gets or sets both-sided session compatibility.
        /// </summary>
        /// <remarks>
        /// This property is a hack. It's sometimes checked temporarily by certain methods when
        /// doing something like deserialization, so that the code in those methods can avoid dealing with the
        /// handling of compatibility with sessions saved from aids where the opposite side is unavailable.
        /// </remarks>
        public FittingSide SessionCompatibleSide { get; set; }

        /// <summary>
        /// Gets the (read-only) key value pairs containing data about the HAs on left and right sides.
        /// </summary>
        public IReadOnlyPair<IStartFittingAid> StartFittingAids { get; private set; }

        /// <summary>
        /// Gets the remote device information of the connected aid.
        /// DO NOT USE THIS - THIS IS PART OF THE AIRFIT DEVICE CONNECTION
        /// </summary>
        public IRemoteDevicesInformationProvider RemoteDevicesInformationProvider { get; }

        /// <summary>
        /// A [wrapped] session from which to get fittings, if fitting type is take from session. For processes
        /// using these fittings, there isn't currently any synchronization, resulting in the
        /// possibility that multiple operations will simultaneous make updates to the fittings. This should be
        /// addressed.
        /// </summary>
        public IPair<ISavedSessionHearingAidData>? SourceSessionData { get; }

        /// <summary>
        /// Gets or sets the session to be associated with the State Machine. Used to create new session.
        /// </summary>
        public IOfficeSystemFittingSession? SelectedSession { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the state machine is stopping
        /// </summary>
        private bool IsStopping { get; set; }

        /// <summary>
        /// Gets the fitting type to perform.
        /// </summary>
        public FittingType FittingType { get; private set; }

        /// <summary>
        /// The fitting type to use if any to use when moving out of the Select Fitting page..
        /// </summary>
        public FittingType? ContinuationFromFittingType { get; }

        /// <summary>
        /// Gets the state factory to use.
        /// </summary>
        public IStartFittingStateFactory StateFactory { get; }
    }
}
