using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.StateMachines.WirelessDiscovery
{
    /// <summary>
    /// Aggregate state machine that advertises for aids to pair has a collector state
    /// and an evaluator state. Discovery info updates are reported by it.
    /// </summary>
    public class BleDiscoveryStateMachine : IDisposable
    {
        /// <summary>
        /// Made lazily by whichever of completion or WaitForFinished comes first, under the wait
        /// lock.
        /// </summary>
        private ManualResetEvent _discoveryResetComplete;

        /// <summary>
        /// A guard to ensure the user callback occurs only once. Used with Interlocked.
        /// </summary>
        private int _discoveryCompleteHandlerInvokedFlag;

        /// <summary>
        /// Shared by all machines. It goes up by one on each Stop, so each new machine takes the
        /// next session id.
        /// </summary>
        private static int _nextDiscoverySessionId;

        private readonly AsyncAutoResetEvent _resetDiscoveryCacheEvent;

        private bool _isStopping;

        private readonly Action<List<IWirelessAidDiscoveryData>> _onUpdateHandler;

        private readonly Action<bool> _onCompleteHandler;

        private readonly Action<string, string, FittingSide, Action<IReadOnlyPair<IStartFittingAid>>>
            _onTargetedCompleteHandler;

        private readonly object _wirelessAidDiscoveryInfosLock = new object();

        private readonly Dictionary<string, IWirelessAidDiscoveryData> _wirelessAidDiscoveryInfos =
            new Dictionary<string, IWirelessAidDiscoveryData>();

        private readonly object _startLock = new object();

        private readonly object _waitForCompleteLock = new object();

        private readonly FittingSide _initialTargetSide = FittingSide.None;

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Initializes a new instance of <see cref="BleDiscoveryStateMachine"/>.
        /// </summary>
        /// <param name="progModel">The programmer model.</param>
        /// <param name="communicationsManager">The communications manager.</param>
        /// <param name="onUpdateHandler">Called to report update of discovery data.</param>
        /// <param name="onCompleteHandler">Callback for when search completes.</param>
        /// <param name="onAdvertisementHandler">Callback for when an advertisement packet has been received.</param>
        public BleDiscoveryStateMachine(
            IWirelessProgrammerModel progModel,
            IWirelessCommunicationsManager communicationsManager,
            Action<List<IWirelessAidDiscoveryData>> onUpdateHandler,
            Action<bool> onCompleteHandler,
            Action<IAdvertisementData> onAdvertisementHandler
            )
        {
            Log = BasicLogManager.GetLogger(GetType());
            // The id is taken at construction. A machine made after a stop gets a new id, so late
            // results from older sessions can be told apart.
            SessionId = _nextDiscoverySessionId;
            ProgrammerModel = progModel;
            CommunicationsManager = communicationsManager;
            _onUpdateHandler = onUpdateHandler;
            _onCompleteHandler = onCompleteHandler;
            AdvertisementReporter = onAdvertisementHandler;
            _resetDiscoveryCacheEvent = new AsyncAutoResetEvent(false);
        }

        /// <summary>
        /// Constructor that accepts callbacks for targeted discovery.
        /// Sets up the object for Targeted Mode.
        /// </summary>
        /// <param name="progModel">The programmer model.</param>
        /// <param name="communicationsManager">The communications manager.</param>
        /// <param name="onUpdateHandler">Called to report update of discovery data.</param>
        /// <param name="onTargetedCompleteHandler">Callback for when targeted search completes.</param>
        /// <param name="targetedInstrumentSerialNumbers">Serial numbers to target.</param>
        /// <param name="targetedDiscoverySucceededHandler">Callback for when targeted search was successful.</param>
        public BleDiscoveryStateMachine(
            IWirelessProgrammerModel progModel,
            IWirelessCommunicationsManager communicationsManager,
            Action<List<IWirelessAidDiscoveryData>> onUpdateHandler,
            Action<string, string, FittingSide, Action<IReadOnlyPair<IStartFittingAid>>> onTargetedCompleteHandler,
            IReadOnlyPair<string> targetedInstrumentSerialNumbers,
            Action<IReadOnlyPair<IStartFittingAid>> targetedDiscoverySucceededHandler)
            : this(progModel, communicationsManager, onUpdateHandler, null, null)
        {
            // Starts empty for both sides. The collector fills in each side as its target is
            // found.
            TargetedSerialsFound = new Pair<string>(string.Empty, string.Empty);
            _onTargetedCompleteHandler = onTargetedCompleteHandler;

            TargetedSerialNumbers = targetedInstrumentSerialNumbers;

            TargetedDiscoverySucceededHandler  = targetedDiscoverySucceededHandler;

            // At least one side must hold a serial that is not blank. A pair with both sides blank
            // is rejected.
            _initialTargetSide = targetedInstrumentSerialNumbers.GetTrueSide(
                adr => !string.IsNullOrWhiteSpace(adr));
            if (_initialTargetSide == FittingSide.None)
            {
                throw new ArgumentException(@"No serial numbers provided for targeted discovery.", nameof(targetedInstrumentSerialNumbers));
            }
        }

        /// <summary>
        /// Destroys the state machine and all owned objects.
        /// </summary>
        public void Dispose()
        {
            _discoveryResetComplete?.Dispose();
            _discoveryResetComplete = null;
            _cancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        public int SessionId { get; }

        protected IBasicLog Log { get; }

        /// <summary>
        /// Gets the communications manager used while discovering aids.
        /// </summary>
        internal IWirelessCommunicationsManager CommunicationsManager { get; }

        /// <summary>
        /// Gets the programmer model to use while discovering aids.
        /// </summary>
        public IWirelessProgrammerModel ProgrammerModel { get; }

        /// <summary>
        /// Gets a value indicating whether or not this search is currently active.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Gets a value indicating whether or not this search has started and completed.
        /// </summary>
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Starts the process of adding info.
        /// </summary>
        public void Start()
        {
            // The lock lets only one caller start the machine; later calls return at once.
            lock (_startLock)
            {
                if (IsStarted)
                {
                    return;
                }

                IsStarted = true;
            }

            // Launched outside the lock, so Start does not hold the lock while the machine runs.
            LaunchStateMachineWithInitialState(
                new BleCollectDiscoveryResultsState(this, AdvertisementReporter, _resetDiscoveryCacheEvent));
        }

        /// <summary>
        /// Used to start running State Machine tasks including the "initial" state.
        /// </summary>
        /// <param name="nextState">Initial state to run.</param>
        private void LaunchStateMachineWithInitialState(IDiscoveryState nextState)
        {
            // Without a first state nothing could run, so a null one is rejected before the task
            // starts.
            if (nextState == null)
            {
                throw new ArgumentNullException("nextState");
            }

            // grab the initial state locally
            IDiscoveryState currentState = nextState;

            var token = _cancellationTokenSource.Token;

            Task.Run(async () =>
            {
                try
                {
                    // Once we have the next state, we should dispose of the current state
                    // then assign the next state to the current state, then enter the new current state.
                    while (!token.IsCancellationRequested)
                    {
                        try
                        {
                            // A null next state ends the loop. Each state leaves and its own
                            // instance is disposed before the next one runs.
                            nextState = await currentState.EnterAsync(token).ConfigureAwait(false);

                            currentState?.Dispose();
                            if (nextState == null)
                            {
                                break;
                            }

                            currentState = nextState;
                        }
                        catch (Exception ex)
                        {
                            // A fault in any state ends the machine, but the completion callback
                            // and cleanup still run.
                            Log.Error($"{GetType().FullName} StateMachine Threw in State {nextState}", ex);
                            break;
                        }
                    }

                    // Completion counts as interrupted only when the token was cancelled, as by
                    // Stop, not when a state ended on its own.
                    var wasInterrupted = token.IsCancellationRequested;

                    InvokeDiscoveryCycleCompleteCallback(wasInterrupted);
                }
                finally
                {
                    // at the end of the search clean up whatever the state currently is, which should
                    // only be an exit state at this point
                    currentState?.Dispose();

                    // IsCompleted and the event are set under the same lock WaitForFinished uses.
                    // So a waiter either sees completion or an event that will be set.
                    lock (_waitForCompleteLock)
                    {
                        IsCompleted = true;

                        if (_discoveryResetComplete == null)
                        {
                            // Created already set when no waiter came first, so a later WaitOne
                            // returns at once.
                            _discoveryResetComplete = new ManualResetEvent(true);
                        }

                        _discoveryResetComplete.Set();
                    }
                }
            });
        }


        /// <summary>
        /// Blocks until the state machine reaches completion.
        /// </summary>
        /// <remarks>
        /// Should only be called if you know the state machine is going to complete at some time.
        /// State machines are expected to take a reasonably short amount of time to complete once started.
        /// All state machines accept cancellation tokens and should be shut down once cancelled.
        /// </remarks>
        internal void WaitForFinished()
        {
            lock (_waitForCompleteLock)
            {
                // Returns at once for a machine never started or already done, so it cannot block
                // forever on those.
                if (!IsStarted || IsCompleted)
                {
                    return;
                }

                if (_discoveryResetComplete == null)
                {
                    _discoveryResetComplete = new ManualResetEvent(false);
                }
            }

            // The wait runs outside the lock so the finishing task can take the lock to set the
            // event.
            _discoveryResetComplete?.WaitOne();
        }

        /// <summary>
        /// Invokes the process discovery done callback on the caller's thread.
        /// </summary>
        /// <param name="wasInterrupted">Whether or not the discovery was interrupted.</param>
        private void InvokeDiscoveryCycleCompleteCallback(bool wasInterrupted = false)
        {
            // only allow the user callback to occur once
            if (Interlocked.CompareExchange(ref _discoveryCompleteHandlerInvokedFlag, 1, 0) != 0)
            {
                return;
            }

            if (IsTargeted)
            {
                // Right goes first and Left second, and the side first targeted comes after them.
                var sid = TargetedSerialsFound.Right;
                var rid = TargetedSerialsFound.Left;
                _onTargetedCompleteHandler(sid, rid, _initialTargetSide, TargetedDiscoverySucceededHandler);
            }
            else
            {
                _onCompleteHandler(wasInterrupted);
            }
        }

        /// <summary>
        /// Adds/Updates the discovery info for a given serial number. Not thread safe.
        /// </summary>
        /// <param name="serialNumber">Serial number of the instrument.</param>
        /// <param name="aidInfo">Aid information related to the instrument.</param>
        public void AddOrUpdateWirelessAidDiscoveryInfo(string serialNumber, IWirelessAidDiscoveryData aidInfo)
        {
            // Null data is dropped rather than stored under the serial.
            if (aidInfo == null) return;
            lock (_wirelessAidDiscoveryInfosLock)
            {
                _wirelessAidDiscoveryInfos[serialNumber] = aidInfo;
            }
        }

        /// <summary>
        /// Resets the discovery cache.
        /// </summary>
        public void ResetDiscoveryCache()
        {
            if (IsTargeted)
            {
                // A targeted search tracks found serials itself, so clearing the cache is refused.
                throw new InvalidOperationException("Cannot ResetDiscoveryCache for targeted discovery.");
            }

            lock (_wirelessAidDiscoveryInfosLock)
            {
                // The event tells the running scan to clear the driver cache too, so cleared aids
                // can be found again.
                _wirelessAidDiscoveryInfos.Clear();
                _resetDiscoveryCacheEvent?.Set();
            }
        }

        /// <summary>
        /// Gets the action to be used to report a received advertisement packet.
        /// </summary>
        public Action<IAdvertisementData> AdvertisementReporter { get; }

        /// <summary>
        /// Invokes the AidsDiscovered callback using the OnReportCollectionResults handler.
        /// Not thread safe.
        /// </summary>
        public void FireUpdateEvent()
        {
            if (_onUpdateHandler != null)
            {
                // report all of the discovery infos that the discovery state machine has found
                lock (_wirelessAidDiscoveryInfosLock)
                {
                    // this method gets called in a loop; the callback mustn't eat the collection during enumeration
                    // so a copy of the collection is made, then processed, and diligence is taken elsewhere
                    var list = _wirelessAidDiscoveryInfos.Values.ToList();
                    // The handler runs while the lock is held, so it must not call back into
                    // methods that take this lock on another thread.
                    _onUpdateHandler(list);
                }
            }
        }

        /// <summary>
        /// Determines if this instance is actively executing.
        /// </summary>
        /// <returns><b>True</b> if executing; otherwise, <b>false</b>.</returns>
        public bool IsExecuting()
        {
            // A stopped machine counts as not executing, even before its task has completed.
            return IsStarted && !IsCompleted && !_isStopping;
        }

        /// <summary>
        /// Stops an active state machine.
        /// </summary>
        public void Stop()
        {
            if (!IsExecuting())
            {
                return;
            }

            // Stop only cancels and returns. The completion callback still comes from the
            // background task, with interrupted set to true.
            _cancellationTokenSource.Cancel();
            _isStopping = true;

            // increment this ID so that this session can be uniquely identified
            // from other discovery sessions, and valid messages can be discerned from stragglers
            Interlocked.Increment(ref _nextDiscoverySessionId);
        }

        /// <summary>
        /// Gets the instrument serial numbers to target.
        /// </summary>
        public IReadOnlyPair<string> TargetedSerialNumbers { get; }

        /// <summary>
        /// Gets whether this instance represents a targeted search.
        /// </summary>
        public bool IsTargeted => TargetedSerialNumbers != null;

        /// <summary>
        /// Gets the serial numbers that were found for targeted discovery.
        /// </summary>
        public IPair<string> TargetedSerialsFound { get; }

        /// <summary>
        /// Gets the called when targeted discovery succeeds.
        /// </summary>
        private Action<IReadOnlyPair<IStartFittingAid>> TargetedDiscoverySucceededHandler { get; }
    }
}
