/*
 * Coordinates real-time data polling for the left and right fitting instruments. Initialize builds
 * one RealTimeDataRunner per instrument. Start and stop calls toggle the device model's RTD flag,
 * drive the runner and record which sides were requested in a SideHelper, which lets a reconnected
 * instrument resume polling. Runners report running changes back; the manager then attaches to
 * their data events and mutes or unmutes the tinnitus stimulus. Incoming data is cached per side
 * and re-dispatched through IBeginInvoke before subscribers see it. Public events use weak
 * multicast delegates, and restore points capture the runners together with the requested side.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.RealTime;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    public class RealTimeManager : IDisposable
    {
        /// <summary>
        /// Snapshot of the runner for each single side in the pair's supported side, taken together
        /// with the side that had real-time requested at that moment.
        /// </summary>
        public class RealTimeRestorePoint
        {
            private FittingSide _requestedSide;
            private readonly Dictionary<FittingSide, RealTimeDataRunner> _realTimeRequestWrappers = new();

            internal RealTimeRestorePoint(Pair<RealTimeDataRunner> realTimeRequestWrappers, FittingSide requestedSide)
            {
                foreach (FittingSide side in realTimeRequestWrappers.SupportedSide.GetSingleSideIterator())
                {
                    _realTimeRequestWrappers[side] = realTimeRequestWrappers[side];
                }

                _requestedSide = requestedSide;
            }

            /// <summary>
            /// Returns null for a side that was not in the snapshot; CreateRestorePoint uses this
            /// to skip sides with no captured runner.
            /// </summary>
            internal RealTimeDataRunner GetRealTimeRequestWrapper(Side side)
            {
                return _realTimeRequestWrappers.ContainsKey(side.ToFittingSide())
                    ? _realTimeRequestWrappers[side.ToFittingSide()]
                    : null;
            }

            public FittingSide RequestedSide => _requestedSide;

            /// <summary>
            /// Lets a caller change the stored requested side after the snapshot has been taken.
            /// </summary>
            public void OverrideRequestedSide(FittingSide side)
            {
                _requestedSide = side;
            }
        }

        private readonly IBeginInvoke _beginInvoker;
        private readonly ICommunicationsManager _communicationsManager;
        /// <summary>
        /// Sides for which real-time was requested. A side is added on start and removed only by a
        /// stop that removes the request, so it survives a disconnect.
        /// </summary>
        private readonly SideHelper _realTimeRequestedSide = new();
        private readonly Pair<IFittingInstrument> _fittingInstruments = new();
        /// <summary>
        /// One runner per instrument side; created in Initialize and emptied on re-initialize and
        /// on dispose.
        /// </summary>
        private readonly Pair<RealTimeDataRunner> _realTimeDataRunners = new();
        /// <summary>
        /// Latest data per side, written on whichever thread delivered it, before any dispatch to
        /// subscribers.
        /// </summary>
        private readonly IPair<IRealTimeDataAcousticView> _lastReadRealTimeData = new Pair<IRealTimeDataAcousticView>();
        private readonly Stopwatch _commThreadStopwatch = new();
        private readonly Stopwatch _uiThreadStopwatch = new();
        public long CommThreadRtdDelay { get; private set; }
        public long UiThreadRtdDelay { get; private set; }
        private Dictionary<int, TinnitusStimulusMode> _tinnitusStimulusStatePerPreset;
        private WeakMulticastDelegate<EventHandler> _realTimeCurrentPollingChanged;

        /// <summary>
        /// Add and remove go through WeakMulticastDelegate on the backing field named in the
        /// attribute; the other two events work the same way.
        /// </summary>
        [WeakEvent("_realTimeCurrentPollingChanged")]
        public event EventHandler RealTimeCurrentPollingChanged
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _realTimeCurrentPollingChanged, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _realTimeCurrentPollingChanged, value);
        }

        private void FireRealTimeCurrentPollingChanged()
        {
            _realTimeCurrentPollingChanged?.Invoke(this, EventArgs.Empty);
        }

        private int _realTimeDataAvailableEventCount;

        private WeakMulticastDelegate<RealTimeDataAvailableHandler> _realTimeDataAvailable;

        [WeakEvent("_realTimeDataAvailable")]
        public event RealTimeDataAvailableHandler RealTimeDataAvailable
        {
            add
            {
                _realTimeDataAvailableEventCount++;
                WeakMulticastDelegate<RealTimeDataAvailableHandler>.Add(ref _realTimeDataAvailable, value);
            }

            remove
            {
                _realTimeDataAvailableEventCount--;
                WeakMulticastDelegate<RealTimeDataAvailableHandler>.Remove(ref _realTimeDataAvailable, value);
            }
        }

        private WeakMulticastDelegate<EventHandler> _realTimeForFittingRequestChanged;

        [WeakEvent("_realTimeForFittingRequestChanged")]
        public event EventHandler RealTimeForFittingRequestChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _realTimeForFittingRequestChanged, value);
            }

            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _realTimeForFittingRequestChanged, value);
            }
        }

        /// <summary>
        /// Raises the request event and then the general polling event, so listeners of either one
        /// see a start.
        /// </summary>
        private void FireRealTimeForFittingRequestChanged()
        {
            _realTimeForFittingRequestChanged?.Invoke(this, EventArgs.Empty);
            FireRealTimeCurrentPollingChanged();
        }

        public RealTimeManager(ICommunicationsManager communicationsManager, IBeginInvoke beginInvoker)
        {
            _communicationsManager = communicationsManager;
            _beginInvoker = beginInvoker;
            _tinnitusStimulusStatePerPreset = new Dictionary<int, TinnitusStimulusMode>();
        }

        public void Initialize(IFittingInstrument rightInstrument, IFittingInstrument leftInstrument)
        {
            // Undoes what an earlier call set up: detaches the connection handler, stops the old
            // runner and its subscriptions, and empties each runner slot before the instruments
            // are replaced.
            foreach (IFittingInstrument instrument in _fittingInstruments)
            {
                instrument.InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectionStatusChanged;
                RealTimeDataRunner oldRunner = _realTimeDataRunners[instrument.Side];
                if (oldRunner != null)
                {
                    oldRunner.StopRealTimeData();
                    oldRunner.RunningStateChanged -= RealTimeManager_RunningStateChanged;
                    oldRunner.RealTimeDataAvailable -= RealTimeManager_RealTimeDataAvailable;
                }

                _realTimeDataRunners.SetValue(instrument.Side, null);
            }

            _fittingInstruments.Right = rightInstrument;
            _fittingInstruments.Left = leftInstrument;
            // Only RunningStateChanged is attached here; the data event is attached later, when
            // the runner reports that it is running.
            foreach (IFittingInstrument instrument in _fittingInstruments)
            {
                instrument.InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectionStatusChanged;
                _realTimeDataRunners.SetValue(instrument.Side, new RealTimeDataRunner(instrument));
                _realTimeDataRunners[instrument.Side].RunningStateChanged += RealTimeManager_RunningStateChanged;
            }
        }

        public bool CanGetRealTimeDataFromInstrument(FittingSide side)
        {
            // Looks only at the runner of exactly the given side.
            return _realTimeDataRunners[side].CanStartRealTimeData;
        }

        public bool IsRealTimeSupported(FittingSide side)
        {
            // Any versus All: over a view of both sides, one supporting runner is enough for
            // real-time to count as supported, but the current-state check needs both runners able
            // to start.
            return _realTimeDataRunners.ViewFrom(side).Any((x => x.IsRealTimeDataSupported));
        }

        public bool IsRealTimeSupportedInCurrentState(FittingSide side)
        {
            return _realTimeDataRunners.ViewFrom(side).All((x => x.CanStartRealTimeData));
        }

        public bool IsInstrumentSourceValidForRealTime(FittingSide side)
        {
            // Only a live source qualifies; an instrument with any other source returns false.
            return _fittingInstruments[side].Source == FittingInstrumentSource.Live;
        }

        public IRealTimeDataAcousticView GetLastReadDataPoints(Side side)
        {
            return _lastReadRealTimeData[side];
        }

        public void StartRealTimeForFitting(Side side)
        {
            StartRealTime(side);
        }

        public void StopRealTimeForFitting(Side side)
        {
            StopRealTime(side);
        }

        private void StartRealTime(Side side)
        {
            // The device model may be absent, in which case only the request record and the runner
            // are updated.
            _communicationsManager.GetDeviceModel(side)?.SetRTDOn(true);
            _realTimeRequestedSide.Add(side);
            _realTimeDataRunners[side].StartRealTimeData();
            FireRealTimeForFittingRequestChanged();
        }

        /// <summary>
        /// With removeRequest false the side stays requested, and the connection handler relies on
        /// that to restart it when the instrument reconnects.
        /// </summary>
        private void StopRealTime(Side side, bool removeRequest = true)
        {
            _communicationsManager.GetDeviceModel(side)?.SetRTDOn(false);
            _realTimeDataRunners[side].StopRealTimeData();
            if (removeRequest)
            {
                _realTimeRequestedSide.Remove(side);
            }
        }

        public void StopAllRealTimeRequests()
        {
            // Stops each single side of the runners' supported side and removes its request; only
            // the polling event is raised, not the request event.
            foreach (Side side in _realTimeDataRunners.SupportedSide.GetSingleDormerex2SideIterator())
            {
                StopRealTime(side);
            }

            FireRealTimeCurrentPollingChanged();
        }

        /// <summary>
        /// Captures the runners and the requested side. When stopRealTime is set, each requested
        /// side that has a captured runner is stopped with its request removed, so after this call
        /// the requested side is kept only in the returned restore point.
        /// </summary>
        public RealTimeRestorePoint CreateRestorePoint(bool stopRealTime)
        {
            FittingSide requestedSide = _realTimeRequestedSide.Side;
            var restorePoint = new RealTimeRestorePoint(_realTimeDataRunners, requestedSide);
            if (stopRealTime)
            {
                var sideIterator = new SideHelper(requestedSide);
                foreach (Side side in sideIterator.SingleDormerex2SideIterator)
                {
                    if (restorePoint.GetRealTimeRequestWrapper(side) != null)
                    {
                        StopRealTime(side);
                    }
                }
            }

            return restorePoint;
        }


        public void Restore(RealTimeRestorePoint restorePoint)
        {
            var sideIterator = new SideHelper(restorePoint.RequestedSide);
            foreach (Side side in sideIterator.SingleDormerex2SideIterator)
            {
                RealTimeDataRunner runner = _realTimeDataRunners[side];
            }
        }

        /// <summary>
        /// Trace: the right side is requested and running, then disconnects, so its runner stops
        /// but the request stays. When it reconnects, IsSideIncluded is true, so StartRealTime runs
        /// again and raises the request event. A side that was never requested stays stopped when
        /// it connects.
        /// </summary>
        private void FittingInstrument_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            Side side = (sender as FittingInstrument).Side;
            if (e.NewStatus.IsConnected())
            {
                if (_realTimeRequestedSide.IsSideIncluded(side))
                {
                    StartRealTime(side);
                }
            }
            else
            {
                StopRealTime(side, false);
            }

            FireRealTimeCurrentPollingChanged();
        }

        /// <summary>
        /// The side is found by matching the sender reference against the runners. A running runner
        /// gets the data handler attached and the tinnitus stimulus muted; a stopped one is
        /// reversed. The polling event is raised only after the mute call completes.
        /// </summary>
        private async void RealTimeManager_RunningStateChanged(object sender, EventArgs e)
        {
            RealTimeDataRunner realTimeDataRunner = sender as RealTimeDataRunner;
            FittingSide fittingSide = _realTimeDataRunners.GetTrueSide(((RealTimeDataRunner r) => r == sender));
            IFittingInstrument instrument = _fittingInstruments[fittingSide];
            if (realTimeDataRunner.IsRunning)
            {
                realTimeDataRunner.RealTimeDataAvailable += RealTimeManager_RealTimeDataAvailable;
                await instrument.TinnitusManager.SetTinnitusStimulusMuteStateAsync(isMuted: true);
            }
            else
            {
                realTimeDataRunner.RealTimeDataAvailable -= RealTimeManager_RealTimeDataAvailable;
                await instrument.TinnitusManager.SetTinnitusStimulusMuteStateAsync(isMuted: false);
            }

            FireRealTimeCurrentPollingChanged();
        }

        /// <summary>
        /// When called off the invoker's thread, the handler stores the data, queues itself again
        /// through BeginInvoke and returns. The queued call stores the same data again and raises
        /// RealTimeDataAvailable on the invoker's thread. The two stopwatches time these passes and
        /// feed CommThreadRtdDelay and UiThreadRtdDelay.
        /// </summary>
        private void RealTimeManager_RealTimeDataAvailable(object sender, RealTimeDataAvailableEventArgs e)
        {
            _commThreadStopwatch.Stop();
            CommThreadRtdDelay = _commThreadStopwatch.ElapsedMilliseconds;
            _lastReadRealTimeData[e.Side] = e.RealTimeData;
            _commThreadStopwatch.Reset();
            _uiThreadStopwatch.Start();
            if (_beginInvoker.InvokeRequired)
            {
                _beginInvoker.BeginInvoke(delegate
                {
                    RealTimeManager_RealTimeDataAvailable(sender, e);
                });
                return;
            }

            _realTimeDataAvailable?.Invoke(this, e);
            _uiThreadStopwatch.Stop();
            UiThreadRtdDelay = _uiThreadStopwatch.ElapsedMilliseconds;
            _commThreadStopwatch.Reset();
            _commThreadStopwatch.Start();
        }

        /// <summary>
        /// Returns the sides whose runner is currently running, not the sides that were requested.
        /// </summary>
        private FittingSide GetRealTimeRequestSide()
        {
            return _realTimeDataRunners.GetTrueSide(x => x.IsRunning);
        }

        public bool IsRealTimeRunningForSide(FittingSide side)
        {
            // Checks the given side against the sides whose runners are running.
            return new SideHelper(GetRealTimeRequestSide()).DoesSideIntersect(side);
        }

        private bool _disposed;
        private bool _disposing;

        /// <summary>
        /// The two flags make cleanup run once; any later call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposing && !_disposed)
            {
                _disposing = true;
                PerformDispose();
            }
        }

        private void PerformDispose()
        {
            if (_disposing)
            {
                // Connection handlers are detached first, so no connection change can restart
                // polling during shutdown.
                foreach (IFittingInstrument instrument in _fittingInstruments)
                {
                    instrument.InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectionStatusChanged;
                }

                // Stops every side and removes its request, then detaches from the runners and
                // empties both slots.
                StopAllRealTimeRequests();
                foreach (RealTimeDataRunner runner in _realTimeDataRunners)
                {
                    runner.RunningStateChanged -= RealTimeManager_RunningStateChanged;
                }

                _realTimeDataRunners.Left = null;
                _realTimeDataRunners.Right = null;
            }

            _disposed = true;
        }

        private Dictionary<int, TinnitusStimulusMode> SetTinnitusState(IFittingInstrument fittingInstrument, TinnitusStimulusMode mode, params int[] indexes)
        {
            Dictionary<int, TinnitusStimulusMode> stimulusModePerPreset = new Dictionary<int, TinnitusStimulusMode>();
            ITinnitusFeature tinnitusFeature = fittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>();
            if (tinnitusFeature != null)
            {
                foreach (ITinnitusFeaturePreset featurePreset in tinnitusFeature.FeaturePresets)
                {
                    if (indexes.Length != 0 && !indexes.Contains(featurePreset.PresetIndex))
                    {
                        continue;
                    }

                    stimulusModePerPreset.Add(featurePreset.PresetIndex, featurePreset.TinnitusStimulusMode.Position);
                    featurePreset.TinnitusStimulusMode.TrySetPosition(mode);
                }
            }

            return stimulusModePerPreset;
        }

        private void RestoreTinnitusStimulusState(IFittingInstrument fittingInstrument, Dictionary<int, TinnitusStimulusMode> statesPerPreset)
        {
            ITinnitusFeature tinnitusFeature = fittingInstrument.VirtualHearingAid?.GetComponent<ITinnitusFeature>();
            if (tinnitusFeature != null)
            {
                foreach (KeyValuePair<int, TinnitusStimulusMode> stateForPreset in statesPerPreset)
                {
                    tinnitusFeature.FeaturePresets[stateForPreset.Key].TinnitusStimulusMode.TrySetPosition(stateForPreset.Value);
                }
            }
        }
    }

    /// <summary>
    /// Carries the side and its real-time data; the constructor is internal, so only this assembly
    /// creates these arguments.
    /// </summary>
    public delegate void RealTimeDataAvailableHandler(object sender, RealTimeDataAvailableEventArgs e);
    public class RealTimeDataAvailableEventArgs : EventArgs
    {
        internal RealTimeDataAvailableEventArgs(Side side, IRealTimeDataAcousticView data)
        {
            Side = side;
            RealTimeData = data;
        }

        public Side Side { get; }
        public IRealTimeDataAcousticView RealTimeData { get; }
    }
}
