/*
 * Runs Bluetooth LE aid discovery for a wireless programmer in two modes: passive general
 * discovery that runs until cancelled, and targeted discovery by serial numbers that has a time
 * limit. Three fields form one shared discovery state guarded by _startDiscoveryLock: the token
 * source, the running task and the cached passive instance. Starting either mode takes the lock,
 * stops any discovery already running, then stores a new token and task. Shutdown has two phases:
 * cancel the token, then await the task and clear the state. Reading an instrument is handed to
 * the programmer state machine.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using Nito.AsyncEx;
using ProFit.Framework.Communications.BleDeviceDiscovery;
using ProFit.Framework.Communications.StateMachines;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.CommunicationsManagers
{
    /// <summary>
    /// Manages the communication between the ProFit UI and the ProFit NoahComm.
    /// </summary>
    public class WirelessCommunicationsManager : CommunicationsManager, IWirelessCommunicationsManager
    {
        #region Member variables
        /// <summary>
        /// Set in the constructor and cleared by ShutdownProgrammerModel after disposal, so both
        /// model properties return null after shutdown.
        /// </summary>
        private IWirelessProgrammerModel _wirelessProgrammerModel;

        /// <summary>
        /// The time we wait for advertisements during Targeted Discovery.
        /// </summary>
        private static readonly TimeSpan TargetedDiscoveryDuration = TimeSpan.FromSeconds(30);

        private readonly IBasicLog _log = BasicLogManager.GetLogger(type: typeof(WirelessCommunicationsManager));

        /// <summary>
        /// Used to prevent a reentrancy issue where StartWirelessDiscovery() is called and in the middle of the code,
        /// due to the user clicking the UI too fast, StartWirelessDiscovery() is called again.
        /// This resulted in multiple discovery state machines being active at the same time,
        /// one getting stale data.
        /// </summary>
        private readonly object _startDiscoveryLock = new object();

        /// <summary>
        /// Cancels the current discovery. Each start replaces it, and ClearDiscoveryInfoState
        /// cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource _endDiscoveryToken;
        /// <summary>
        /// The running discovery, or null when none. The shutdown path compares it by reference to
        /// detect whether a newer discovery replaced the one being awaited.
        /// </summary>
        private Task _discoveryTask;
        /// <summary>
        /// Only StartWirelessDiscovery sets this. Every stop path nulls it, so it stays null while
        /// a targeted discovery runs.
        /// </summary>
        private IAllAdvertisingBleAidsDiscovery _currentPassiveGeneralDiscoveryInstance;
        #endregion

        #region Constructor

        [SuppressMessage(category: "Microsoft.Design", checkId: "CA1062:Validate arguments of public methods", Justification = "PRINOZO.Common.Extensions.System.ObjectExtensions.ThrowIfNull() is being used to assert away this concern.")]
        public WirelessCommunicationsManager(
            IWirelessProgrammerModel wirelessProgrammerModel,
            IBeginInvoke beginInvoke, 
            ICommunicationsUI communicationsUi,
            IProgrammerStatusUpdater programmerStatusUpdater)
            : base(beginInvoke, wirelessProgrammerModel, communicationsUi, programmerStatusUpdater)
        {
            _wirelessProgrammerModel = wirelessProgrammerModel.ThrowIfNull(nameof(wirelessProgrammerModel));
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Returns the same field as WirelessProgrammerModel, typed as the base interface.
        /// </summary>
        public override IProgrammerModel ProgrammerModel
        {
            get { return _wirelessProgrammerModel; }
        }

        public IWirelessProgrammerModel WirelessProgrammerModel => _wirelessProgrammerModel;

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a new worker and reader for each discovery. WirelessProgrammerModel must still be
        /// set, so this cannot run after ShutdownProgrammerModel.
        /// </summary>
        private IBleDiscoveryWorker CreateDiscoveryWorker()
        {
            var logger = Logger.Common();

            var discoveryInfoReader = new WirelessAidDiscoveryInfoReader(WirelessProgrammerModel, logger, WirelessProgrammerModel.WirelessDiscoveryDataFactory, WirelessProgrammerModel.InstrumentConfigurationProvider, WirelessProgrammerModel.IsZenrovioRemoteFittingProgrammer);

            return new BleDiscoveryWorker(logger, WirelessProgrammerModel, this, discoveryInfoReader);
        }

        #endregion

        #region Wirelees Discovery Sequence shutdown/start methods

        /// <summary>
        /// Returns null when the programmer is not connected. While a passive discovery is still
        /// running, repeated calls return that same instance. Otherwise any running discovery,
        /// including a targeted one, is stopped before a new passive one starts.
        /// </summary>
        public IAllAdvertisingBleAidsDiscovery StartWirelessDiscovery()
        {
            if (!IsProgrammerConnected()) return null;

            lock (_startDiscoveryLock)
            {
                // Reuse requires three things: the token has not been cancelled, an instance is
                // cached, and its task has not finished. The instance and the task are assigned
                // together below, so a non-null instance implies a non-null task here.
                if (_endDiscoveryToken is { IsCancellationRequested: false } && _currentPassiveGeneralDiscoveryInstance is not null && !_discoveryTask.IsCompleted)
                {
                    return _currentPassiveGeneralDiscoveryInstance;
                }

                // Waits for the previous discovery to end before its token is replaced, so two
                // discovery tasks do not run at once.
                StopWirelessDiscoveryIfNeeded();
                _endDiscoveryToken = new CancellationTokenSource();
                var discoveryLog = BasicLogManager.GetLogger(type: typeof(AllAdvertisingBleAidsDiscovery));
                // The cast requires the programmer connection to be an IBleProgrammerConnection;
                // any other type throws InvalidCastException.
                var discovery = new AllAdvertisingBleAidsDiscovery(
                    discoveryLog,
                    CreateDiscoveryWorker(),
                    signalStrengthThreshold:
                    ((IBleProgrammerConnection)WirelessProgrammerModel.ProgrammerConnection).DefaultBleDeviceDiscoverySettings.SignalStrengthFilteringThreshold);
                // The task is stored in the same locked block as the instance, so readers under
                // the lock never see one without the other.
                _discoveryTask = discovery.DiscoverUntilCancelledAsync(_endDiscoveryToken.Token);
                _currentPassiveGeneralDiscoveryInstance = discovery;
                return _currentPassiveGeneralDiscoveryInstance;
            }
        }

        /// <summary>
        /// Unlike passive discovery, this checks only for the null programmer, not for a live
        /// connection. It never reuses a running discovery: it always stops the current one and
        /// starts fresh.
        /// </summary>
        public IDiscoverPairOfAidsBySerialNumber StartTargetedWirelessDiscovery(string rightTargetedSerialNumber, string leftTargetedSerialNumber)
        {
            if (ProgrammerModel.IsNullProgrammer) return null;

            lock (_startDiscoveryLock)
            {
                StopWirelessDiscoveryIfNeeded();
                _endDiscoveryToken = new CancellationTokenSource();
                var discoveryLog = BasicLogManager.GetLogger(type: typeof(TargetedAidDiscoveryBySerialNumber));
                var discovery = new TargetedAidDiscoveryBySerialNumber(
                    discoveryLog,
                    CreateDiscoveryWorker(),
                    signalStrengthThreshold:
                    ((IBleProgrammerConnection)WirelessProgrammerModel.ProgrammerConnection).DefaultBleDeviceDiscoverySettings
                    .SignalStrengthFilteringThreshold);
                // A WindowsBluetooth programmer waits 45 seconds for advertisements; any other
                // type uses the 30-second default.
                var targetedDiscoveryDuration = ProgrammerModel.ProgrammerConnection.ProgrammerType == PRINOZO.FCP.Programmers.ProgrammerType.WindowsBluetooth ? TimeSpan.FromSeconds(45) : TargetedDiscoveryDuration;
                _discoveryTask = discovery.DiscoverAidsBySerialNumbers(
                    rightTargetedSerialNumber,
                    leftTargetedSerialNumber,
                    targetedDiscoveryDuration,
                    _endDiscoveryToken.Token);
                // This instance is not cached, so a later StartWirelessDiscovery call stops it
                // instead of returning it.
                return discovery;
            }
        }

        /// <summary>
        /// Reads the shutdown task inside the lock, so it works from a consistent view of the
        /// fields. It then blocks the calling thread until discovery has ended.
        /// </summary>
        public void StopWirelessDiscoveryIfNeeded()
        {
            Task waitForDiscoveryShutdownTask;

            lock (_startDiscoveryLock)
            {
                waitForDiscoveryShutdownTask = WaitForWirelessDiscoveryShutdownCompleteAsync();
            }

            // NOTE: We are using this TaskExtensions for consistency with the rest of code until we find a solution that work well with all code base.
            waitForDiscoveryShutdownTask.AwaitSynchronously();
        }

        /// <summary>
        /// Only requests cancellation. It neither waits nor clears fields, so it must be followed
        /// by WaitForWirelessDiscoveryShutdownCompleteAsync.
        /// </summary>
        private void BeginShutdownWirelessDiscovery()
        {
            lock (_startDiscoveryLock)
            {
                _endDiscoveryToken?.Cancel();
            }
        }

        /// <summary>
        /// When no discovery is running, the state is cleared at once and the returned task is
        /// already complete. Otherwise the method cancels the token, drops the passive instance and
        /// awaits the running task outside the lock.
        /// </summary>
        private async Task WaitForWirelessDiscoveryShutdownCompleteAsync(CancellationToken cancellationToken = default)
        {
            Task waitForDiscoveryToEndTask;
            lock (_startDiscoveryLock)
            {
                if (_discoveryTask?.IsCompleted == false)
                {
                    waitForDiscoveryToEndTask = _discoveryTask;
                    _endDiscoveryToken?.Cancel();
                    _currentPassiveGeneralDiscoveryInstance = null;
                }
                else
                {
                    ClearDiscoveryInfoState();

                    return;
                }
            }

            // Used only to report the elapsed wait when the caller cancels.
            var startWaitTime = DateTimeOffset.UtcNow;

            try
            {
                // WaitAsync lets the caller's token end the wait without waiting for the discovery
                // task. The discovery's own token has already been cancelled above.
                await waitForDiscoveryToEndTask.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException)
            {
                // A cancellation raised by the discovery task itself counts as a normal end and is
                // swallowed. Only cancellation of the caller's token is rethrown.
                if (cancellationToken.IsCancellationRequested)
                {
                    _log.Info(message: $"The caller's token was cancelled " +
                                          $"in {nameof(WaitForWirelessDiscoveryShutdownCompleteAsync)} " +
                                          $"after waiting {(DateTimeOffset.UtcNow - startWaitTime).TotalMilliseconds}ms.");
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Other failures are logged, not rethrown, so the finally block still runs its
                // state check.
                _log.Warn(message: $"Caught exception {ex.Message} waiting for the discovery task to complete", ex);
            }
            finally
            {
                lock (_startDiscoveryLock)
                {
                    // If a newer discovery has replaced the field during the wait, its state is
                    // left untouched.
                    if (ReferenceEquals(waitForDiscoveryToEndTask, _discoveryTask))
                    {
                        // The task can still be running when the caller's token ended the wait
                        // early. The fields are then kept, so the next caller waits on the same
                        // task.
                        if (_discoveryTask.IsCompleted)
                        {
                            ClearDiscoveryInfoState();
                        }
                        else
                        {
                            _log.Info(message: $"Returning from {nameof(WaitForWirelessDiscoveryShutdownCompleteAsync)} early " +
                                               $"due to the caller's token being cancelled ({cancellationToken.IsCancellationRequested}), " +
                                               $"the next caller will have to wait for the spindown to finish.");
                        }
                    }
                }
            }

            return;

            // Cancels before disposing, and tolerates a token that is already null.
            void ClearDiscoveryInfoState()
            {
                _discoveryTask = null;
                _endDiscoveryToken?.Cancel();
                _endDiscoveryToken?.Dispose();
                _endDiscoveryToken = null;
                _currentPassiveGeneralDiscoveryInstance = null;
            }
        }

        /// <summary>
        /// The countdown event is passed through unchanged to the state machine.
        /// </summary>
        public void ReadWirelessInstrument(Side side, AsyncCountdownEvent devicePairingCountdownEvent)
        {
            ProgrammerStateMachine.CreateWirelessDeviceStateMachine(side, attemptingRecovery: false, devicePairingCountdownEvent);
        }

        public void ReadInstrumentForRemoteFitting(Side side)
        {
            ProgrammerStateMachine.CreateDeviceStateMachineForRemoteFitting(side);
        }

        #endregion

        #region CommunicationsManager implementation

        /// <summary>
        /// Maps the base class's shutdown hooks onto the wireless cancel-then-wait pair.
        /// </summary>
        protected override void BeginDiscoveryShutdown()
        {
            BeginShutdownWirelessDiscovery();
        }

        protected override Task WaitForDiscoveryShutdownCompleteAsync(CancellationToken cancellationToken = default)
        {
            return WaitForWirelessDiscoveryShutdownCompleteAsync(cancellationToken);
        }

        protected override void ShutdownProgrammerModel()
        {
            _wirelessProgrammerModel?.Dispose();
            _wirelessProgrammerModel = null;
        }

        /// <summary>
        /// Cancels and captures the wait task in one locked step, so no new discovery can start
        /// between the two calls.
        /// </summary>
        public override Task StopAllDiscoveryAsync(CancellationToken cancellationToken)
        {
            Task stopAllDiscoveryTask = null;
            lock (_startDiscoveryLock)
            {
                BeginShutdownWirelessDiscovery();
                stopAllDiscoveryTask = WaitForWirelessDiscoveryShutdownCompleteAsync(cancellationToken);
            }
            return stopAllDiscoveryTask;
        }

        #endregion
    }
}
