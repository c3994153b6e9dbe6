using System;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines.WiredDiscovery;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using ProFit.DataTracking;

namespace ProFit.Framework.Communications.CommunicationsManagers
{
    /// <summary>
    /// Manages the communication between the ProFit UI and the ProFit Command Processor
    /// using Wired (USB) connections.
    /// </summary>
    internal class WiredCommunicationsManager : CommunicationsManager, IWiredCommunicationsManager
    {
        #region Member variables

        /// <summary>
        /// The <see cref="IProgrammerModel"/> that this object manages communications on behalf of.
        /// </summary>
        private IProgrammerModel _wiredProgrammerModel;

        /// <summary>
        /// Holds the ability to cache wired aid discovery data.
        /// </summary>
        private readonly IPair<IWiredAidDiscoveryData> _cachedAidDiscoveryData = new Pair<IWiredAidDiscoveryData>();

        /// <summary>
        /// Used to prevent a reentrancy issue where StartWiredDiscovery() is called and in the middle of the code,
        /// due to the user clicking the UI too fast, StartWiredDiscovery() is called again.
        /// This resulted in multiple discovery state machines being active at the same time,
        /// one getting stale data.
        /// </summary>
        private readonly object _startDiscoveryLock = new object();

        /// <summary>
        /// The state machines used to discover the attached instruments.  One per side.
        /// </summary>
        private readonly IPair<IWiredDiscoveryStateMachine> _wiredDiscoveryStateMachines = new Pair<IWiredDiscoveryStateMachine>();

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of a wired communications manager.
        /// </summary>
        /// <param name="programmerModel">The <see cref="IProgrammerModel"/> to control the communications to.</param>
        /// <param name="communicationsUi">The UI object to help during communications.</param>
        public WiredCommunicationsManager(
            IProgrammerModel programmerModel,
            IBeginInvoke beginInvoke, 
            ICommunicationsUI communicationsUi,
            IProgrammerStatusUpdater programmerStatusUpdater)
            : base(beginInvoke, programmerModel, communicationsUi, programmerStatusUpdater)
        {
            // Kept apart from the base class so ShutdownProgrammerModel can dispose and null it;
            // after that ProgrammerModel returns null.
            _wiredProgrammerModel = programmerModel;
        }

        #endregion

        #region Public properties

        public override IProgrammerModel ProgrammerModel
        {
            // Null once ShutdownProgrammerModel has run, which is why StartWiredDiscovery tests it
            // with a null-tolerant check.
            get { return _wiredProgrammerModel; }
        }

        #endregion

        #region Wired discovery data container methods

        /// <summary>
        /// Stores the data for one side and then raises WiredAidDiscoveryDataChanged with that side
        /// converted to a FittingSide; handlers run on the calling thread.
        /// </summary>
        public void SetWiredAidDiscoveryData(Side side, IWiredAidDiscoveryData data)
        {
            _cachedAidDiscoveryData[side] = data;
            WiredAidDiscoveryDataChanged?.Invoke(sender: this, (side.ToFittingSide(), data));
        }

        /// <summary>
        /// Is raised whenever the wired discovery data has changed.
        /// </summary>
        public event EventHandler<(FittingSide, IWiredAidDiscoveryData)> WiredAidDiscoveryDataChanged;

        /// <summary>
        /// Returns whatever was last stored for the side, or the pair's default if nothing was set.
        /// </summary>
        public IWiredAidDiscoveryData GetWiredAidDiscoveryData(Side side)
        {
            return _cachedAidDiscoveryData[side];
        }

        #endregion

        #region Wired Discovery Sequence shutdown/start methods

        public void StartWiredDiscovery()
        {
            // "!= false" treats a null model the same as a null programmer, so discovery never
            // starts after the model has been shut down.
            if (ProgrammerModel?.IsNullProgrammer != false || !IsProgrammerConnected())
            {
                // The user clicked on the wired connection too fast before the connection could be made (race condition).
                return;
            }

            // The lock is held while both sides are handled, so a second call waits and then sees
            // the state machines the first call made.
            lock (_startDiscoveryLock)
            {
                // Both sides run in parallel, so the time spent stopping an old state machine is
                // not added once per side.
                Parallel.ForEach(FittingSide.Binaural.GetSingleDormerex2SideIterator(), singleSide =>
                {
                    // A side that is still executing keeps its state machine and no new one is
                    // made; only a finished one is stopped and replaced.
                    if (_wiredDiscoveryStateMachines[singleSide] != null)
                    {
                        // Will waiting for completion create a deadlock or otherwise stall the UI?
                        // It seems to work in testing.
                        if (_wiredDiscoveryStateMachines[singleSide].IsExecuting) return;
                        // Waits synchronously for the old state machine to finish before its slot
                        // is overwritten, so two machines never run on one side.
                        StopWiredDiscovery(singleSide);
                    }
                    _wiredDiscoveryStateMachines[singleSide] = new WiredDiscoveryStateMachine(_wiredProgrammerModel, this, ProgrammerStateMachine, singleSide);
                });
            }
        }

        /// <summary>
        /// Blocks the caller until every state machine for the side has finished; calling it from a
        /// context the state machines need could stall.
        /// </summary>
        public void StopWiredDiscovery(FittingSide side, bool retainState = false)
        {
            BeginShutdownWiredDiscovery(side, retainState);
            // NOTE: We are using this TaskExtensions for consistency with the rest of code until we find a solution that work well with all code base.
            WaitForWiredDiscoveryShutdownCompleteAsync(side, retainState).AwaitSynchronously();
        }

        /// <summary>
        /// Same as the FittingSide overload, with the side converted first.
        /// </summary>
        public void StopWiredDiscovery(Side side, bool retainState = false)
        {
            BeginShutdownWiredDiscovery(side.ToFittingSide(), retainState);
            // NOTE: We are using this TaskExtensions for consistency with the rest of code until we find a solution that work well with all code base.
            WaitForWiredDiscoveryShutdownCompleteAsync(side.ToFittingSide(), retainState).AwaitSynchronously();
        }

        /// <summary>
        /// Only signals a stop and does not wait; pair it with
        /// WaitForWiredDiscoveryShutdownCompleteAsync when completion matters.
        /// </summary>
        public void BeginShutdownWiredDiscovery(FittingSide side, bool retainState = false)
        {
            // Each state machine seen from the side is sent Stop with the same retainState flag.
            _wiredDiscoveryStateMachines
                .ViewFrom(side).ForEach(sm => sm.Stop(retainState));
        }

        /// <summary>
        /// retainState is not used here; it only affects the Stop call in
        /// BeginShutdownWiredDiscovery.
        /// </summary>
        public Task WaitForWiredDiscoveryShutdownCompleteAsync(FittingSide side, bool retainState = false, CancellationToken cancellationToken = default)
        {
            return _wiredDiscoveryStateMachines
                .ViewFrom(side).ConvertInParallelAsync(async (stateMachine, viewFromSide) =>
                {
                    // A side that never had a state machine counts as already finished.
                    if (stateMachine != null)
                        await stateMachine.WaitForFinishedAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    return true;
                });
        }

        /// <summary>
        /// Connection and firmware control may both be null when no state machine exists for the
        /// side; they are passed on as they are.
        /// </summary>
        public void ReadWiredInstrument(Side side)
        {
            IProFitWiredDeviceConnection connection = _wiredDiscoveryStateMachines[side]?.CurrentConnection;
            IFirmwareControl firmwareControl = _wiredDiscoveryStateMachines[side]?.CurrentFirmwareControl;
            // Battery voltage is tracked only when the connection reports a summary.
            string powerLevel = connection?.GetBatterySummary();
            if (powerLevel != null)
            {
                TrackData.TrackBatteryVoltage(side, powerLevel);
            }

            ProgrammerStateMachine.CreateWiredDeviceStateMachine(side, connection, firmwareControl, attemptingRecovery: false);
        }

        #endregion

        #region CommunicationsManager implementation

        protected override void BeginDiscoveryShutdown()
        {
            BeginShutdownWiredDiscovery(FittingSide.Binaural);
        }

        protected override Task WaitForDiscoveryShutdownCompleteAsync(CancellationToken cancellationToken = default)
        {
            return WaitForWiredDiscoveryShutdownCompleteAsync(FittingSide.Binaural, false, cancellationToken);
        }

        /// <summary>
        /// The model is disposed here, and from then on ProgrammerModel returns null.
        /// </summary>
        protected override void ShutdownProgrammerModel()
        {
            _wiredProgrammerModel?.Dispose();
            _wiredProgrammerModel = null;
        }

        /// <summary>
        /// Signals a stop on both sides first, then returns the task that waits for them to finish.
        /// </summary>
        public override Task StopAllDiscoveryAsync(CancellationToken cancellationToken)
        {
            BeginShutdownWiredDiscovery(FittingSide.Binaural);
            return WaitForDiscoveryShutdownCompleteAsync(cancellationToken);
        }

        #endregion
    }
}
