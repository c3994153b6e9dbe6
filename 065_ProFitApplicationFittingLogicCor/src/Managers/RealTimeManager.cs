using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.RealTime;
using PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using Newtonsoft.Json;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using Shared.Framework.Components;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore.Managers
{
    public class RealTimeManager : IDisposable, IRealTimeManager
    {
        private static readonly ICategorizedLogger Log = Logger.Common().BindCategory(nameof(RealTimeManager));

        static RealTimeManager()
        {
            // When debugging the amount of points we are sending to costs is significant when stepping in the code so lower our read speed.
            if (Debugger.IsAttached)
            {
                // Skipping items per response lowers the data rate while a debugger is attached.
                LamarrRealTimeDataStreamReader.ThrottleResponsesBySkippingItemsPerResponse = 4;
            }
        }

        private readonly Framework.Components.IBeginInvoke _beginInvoker;
        private readonly Framework.Communications.ICommunicationsManager _communicationsManager;
        
        private readonly Framework.Components.IPair<IFittingInstrument> _fittingInstruments = new Framework.Components.Pair<IFittingInstrument>();
        private readonly Framework.Components.IPair<IEnvironmentsFeature> _environmentsFeatures = new Framework.Components.Pair<IEnvironmentsFeature>();
        private readonly Framework.Components.IPair<IAudioInputFeature> _audioInputFeatures = new Framework.Components.Pair<IAudioInputFeature>();

        private readonly Framework.Components.IPair<IRealTimeDataRunner> _realTimeDataRunners = new Framework.Components.Pair<IRealTimeDataRunner>();

        private readonly Framework.Components.SideHelper _realTimeRequestedSide = new Framework.Components.SideHelper();
        private readonly Framework.Components.IPair<IRealTimeDataAcousticView> _lastReadRealTimeData = new Framework.Components.Pair<IRealTimeDataAcousticView>();

        private readonly Framework.Components.BinauralValueCalculator<RealTimeStatus> _realTimeStatus;

        private readonly Framework.Components.IPair<PauseReason> _pauseReasons = new Framework.Components.Pair<PauseReason>();

        private Framework.Components.SideHelper _realTimeSupportedInCurrentStateSide = new Framework.Components.SideHelper(FittingSide.None);
        
        private CancellationTokenSource _masterRealTimeTokenSource;
        
        private bool _isSupportedFittingType;

        private IList<FittingType> _supportedFittingTypes = new List<FittingType>()
        {
            // Supported as of 2024-05-13. App and Firmware still need to support it for those to work.
            FittingType.LiveSpeechMapping,
            FittingType.LiveNoBtst,
            FittingType.LiveFastSpeechMapping,
        };

        public RealTimeManager(Framework.Communications.ICommunicationsManager communicationsManager, Framework.Components.IBeginInvoke beginInvoker)
        {
            _communicationsManager = communicationsManager.ThrowIfNull(nameof(communicationsManager));
            _beginInvoker = beginInvoker;
            // The combined status is recomputed from both sides through CalculateStatus.
            _realTimeStatus = new Framework.Components.BinauralValueCalculator<RealTimeStatus>(new Framework.Components.Pair<RealTimeStatus>(), CalculateStatus);
            // The fitting type is read once at construction, so later changes to it are not seen.
            _isSupportedFittingType = _supportedFittingTypes.Contains(_communicationsManager.FittingType);
        }

        public void BindToInstrument(IFittingInstrument fittingInstrument, IRealTimeDataRunner realTimeDataRunner = null)
        {
            fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
            var side = fittingInstrument.Side;

            _fittingInstruments[side] = fittingInstrument;

            // Hack alert !!!!!
            // RIC RedPoint doesn't support RTD and instead of adding the vast amount of if statements through out 
            // the class we just say this isn't supported by a RIC RedPoint.
            IsRealTimeFeatureSupported = _isSupportedFittingType && _fittingInstruments.Any(fi => fi.MarketedHearingAidController?.HearingAidController?.IsComponentSupported<IRealTimeDataAcousticViewProvider>() == true);

            // Null runner can be passed for unit test purposes.
            _realTimeDataRunners[side] = realTimeDataRunner ?? new RealTimeDataRunner(fittingInstrument);

            IsLiveRealTimeDataSupported = IsRealTimeFeatureSupported && _realTimeDataRunners.Any(r => r.IsRealTimeDataSupported);

            // Handlers are attached only for a side whose runner supports real time data; other
            // sides never drive supported-side updates.
            if (_isSupportedFittingType && _realTimeDataRunners[side].IsRealTimeDataSupported)
            {
                _realTimeDataRunners[side].RunningStateChanged += RealTimeRunner_RunningStateChanged;

                // When the instrument disconnects we lose our ability to request real time data. This event while help us manage our running state.
                _fittingInstruments[side].InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectionStatusChanged;

                // We need to update our supported state if the User selects a new preset.
                _fittingInstruments[side].CurrentPresetChanged += RealTimeManager_CurrentPresetChanged;

                // When the user changes the position of the enviroment preset telecoil we need to update the supported state.
                _environmentsFeatures[side] = _fittingInstruments[side].VirtualHearingAid.GetComponent<IEnvironmentsFeature>();
                foreach (var preset in _environmentsFeatures[side].FeaturePresets)
                {
                    preset.Environment.PositionChanged += Environment_PositionChanged;
                }

                // By default we will start with the mics enabled in a speech in noise mode. But if the 
                // user changes the preset on our selected side we need to update the supported state.
                _audioInputFeatures[side] = fittingInstrument.VirtualHearingAid.GetComponent<IAudioInputFeature>();
                foreach (var preset in _audioInputFeatures[side].FeaturePresets)
                {
                    preset.SignalConfigurationMode.PositionChanged += SignalConfigurationMode_PositionChanged;
                }
            }

            UpdateSupportedSide();
        }

        private void UpdateSupportedSide(bool stopUnsupportedSides = true)
        {
            // Does nothing when no runner supports live data, which includes after Dispose, so the
            // supported sides stay as they were.
            if (!IsLiveRealTimeDataSupported)
            {
                return;
            }

            var previousSupportedInCurrentStateSide = _realTimeSupportedInCurrentStateSide.Side;

            _fittingInstruments.ForEachSide((fi, side) =>
            {
                // A side qualifies only when its current preset is enabled, its environment is
                // neither telecoil nor Mute, and its mic configuration is enabled.
                var isPresetNotTelecoilOrMute = fi.IsPresetEnabled(fi.CurrentPresetIndex) && !_environmentsFeatures[side].FeaturePresets[fi.CurrentPresetIndex].Environment.Position.IsTelecoilEnvironment && _environmentsFeatures[side].FeaturePresets[fi.CurrentPresetIndex].Environment.Position != EnvironmentName.Mute;
                var isMicEnabled = _audioInputFeatures[side].FeaturePresets[fi.CurrentPresetIndex].SignalConfigurationMode.Position.MicEnabled;

                // If the fitting instrument is not supported or one of the configurations is not in valid state then remove this side.
                if (_realTimeDataRunners[side].CanStartRealTimeData && isPresetNotTelecoilOrMute && isMicEnabled)
                {
                    _realTimeSupportedInCurrentStateSide.Add(side);
                }
                else
                {
                    _realTimeSupportedInCurrentStateSide.Remove(side);
                }
            });

            // The change event is raised only when the set of supported sides actually differs
            // from before.
            if (_realTimeSupportedInCurrentStateSide.Side != previousSupportedInCurrentStateSide)
            {
                _realTimeSupportedSideChanged?.Invoke(this, EventArgs.Empty);
            }

            // This could happen for a few reasons. The preset could change, the environment could change, firmware got an invalid mic configuration, or there could have just been a diconnect.
            if (stopUnsupportedSides)
            {
                // Requested sides that are no longer supported are stopped, not paused, so they
                // will not resume by themselves.
                foreach (var side in _realTimeRequestedSide.SingleDormerex2SideIterator)
                {
                    if (!_realTimeSupportedInCurrentStateSide.IsSideIncluded(side))
                    {
                        Log.Info($"The {side} is was requested but is no longer supported.");
                        StopRealTime(side);
                    }
                }
            }
        }

        private void Environment_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<EnvironmentName> e)
        {
            UpdateSupportedSide();
        }

        private void SignalConfigurationMode_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<SignalConfigurationMode> e)
        {
            // Only a change in mic enablement can change support, so other mode changes are
            // ignored.
            if (e.NewPosition.MicEnabled != e.OldPosition.MicEnabled)
            {
                UpdateSupportedSide();
            }
        }

        private void RealTimeManager_CurrentPresetChanged(object sender, EventArgs e)
        {
            UpdateSupportedSide();
        }

        public bool IsRealTimeFeatureSupported { get; private set; }

        public bool IsLiveRealTimeDataSupported { get; private set; }
        
        public bool IsRealTimeAvailableInCurrentState(FittingSide side)
        {
            return _realTimeSupportedInCurrentStateSide.DoesSideIntersect(side);
        }

        public IReadOnlyBinauralValueCalculator<RealTimeStatus> RealTimeRunnerStatus => _realTimeStatus;

        public IRealTimeDataAcousticView GetLastReadDataPoints(Side side)
        {
            return _lastReadRealTimeData[side];
        }

        public async Task<bool> StartRealTimeForFittingSideAsync(FittingSide side)
        {
            var tasks = new List<Task<bool>>();
            // Only sides supported in the current state are started; the call returns true if any
            // one side started, and false when no side qualifies.
            foreach (var singleDormerex2Side in _realTimeSupportedInCurrentStateSide.GetIntersection(side).GetSingleDormerex2SideIterator())
            {
                tasks.Add(StartRealTimeAsync(singleDormerex2Side));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            return tasks.Any(t => t.Result);
        }

        public void StopRealTimeForFittingSide(FittingSide side)
        {
            foreach (var singleDormerex2Side in side.GetSingleDormerex2SideIterator())
            {
                StopRealTime(singleDormerex2Side);
            }
        }

        public void PauseRealTimeData()
        {
            // Only sides whose runner supports real time get the pause flag; StopRealTime keeps
            // them requested and sets them to Paused.
            foreach (var side in _realTimeDataRunners.GetTrueSide((x, s) => x.IsRealTimeDataSupported).GetSingleDormerex2SideIterator())
            {
                Log.Debug($"Real time paused due to pause request on {side}");
                _pauseReasons[side] |= PauseReason.PauseRequested;
                StopRealTime(side, true);
            }
        }

        public void ResumeRealTimeData(FittingSide resumeSide)
        {
            foreach (var side in _realTimeDataRunners.GetTrueSide((x)=> x.IsRealTimeDataSupported).GetSingleDormerex2SideIterator())
            {
                Log.Debug($"Real time resuming following resume request on {side}");
                // Clears only the pause request; a side still flagged Disconnected stays paused
                // until it reconnects.
                _pauseReasons[side] &= ~PauseReason.PauseRequested;
            }
            // Passing false makes this consider both sides: paused sides outside resumeSide are
            // reset instead of resumed.
            ResumeRealTimeData(resumeSide, false);
        }

        public void StopAllRealTimeRequests()
        {
            Log.Info("Attempting to stop real time data for all sides");

            // Returns early when nothing was ever started or cancellation already happened, which
            // also makes repeated calls harmless.
            if (_masterRealTimeTokenSource == null || _masterRealTimeTokenSource.IsCancellationRequested)
            {
                return;
            }

            // Each requested side is switched off on the device and removed before the token is
            // cancelled.
            _realTimeRequestedSide.SingleDormerex2SideIterator.ForEach(s =>
            {
                _communicationsManager.GetDeviceModel(s)?.SetRTDOn(false);
                _realTimeRequestedSide.Remove(s);

            });
            _masterRealTimeTokenSource.Cancel();
            _masterRealTimeTokenSource = null;
        }

        private RealTimeStatus CalculateStatus(Framework.Components.IReadOnlyPair<RealTimeStatus> sideValues)
        {
            // Sides with a negative status are treated as not requested and are ignored; the
            // result is the highest status of the rest, or NotRunning when none remain.
            var sideValuesRequestedRunning = sideValues.Where(x => x >= 0);

            if (!sideValuesRequestedRunning.Any())
            {
                return RealTimeStatus.NotRunning;
            }

            return sideValuesRequestedRunning.Max();
        }

        // This event fires when we go from a disconnect to a connected. It hasn't affected whether we are running or not so we keep track
        // of whether we are still running.
        private void FittingInstrument_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            var side = (sender as IFittingInstrument).Side;
            if (e.NewStatus.IsConnected())
            {
                // Supported sides are recomputed without stopping requested ones, so a side paused
                // by the disconnect stays requested and can be resumed just below.
                UpdateSupportedSide(false);

                // Only the disconnect reason is cleared; a pause request made by the user still
                // blocks resumption.
                _pauseReasons[side] &= ~PauseReason.Disconnected;

                // If the real time data was running for a this side before the disconnect then it was paused due to the disconnect so we need to try and restart it.
                if (_realTimeStatus[side] == RealTimeStatus.Paused && _realTimeRequestedSide.IsSideIncluded(side))
                {
                    Log.Debug($"Real time resuming following reconnect on {side}");
                    ResumeRealTimeData(side.ToFittingSide(), true);
                }
            }
            else
            {
                Log.Debug($"Real time pausing due to disconnect on {side}");
                _pauseReasons[side] |= PauseReason.Disconnected;

                // A requested side is paused rather than stopped so it stays in the requested set
                // and can restart on reconnect.
                if (_realTimeRequestedSide.IsSideIncluded(side))
                {
                    StopRealTime(side, true);
                    UpdateSupportedSide(false);
                }
                // When the fitting side loses connection, the _realTimeSupportedInCurrentStateSide list is cleared and so on a reconnect, the side default behavior is off.
                // When the fitting side reconnects, we should restore the default behavior and turn on the second side (if supported by the fitting type of the updated session).
                else
                {
                    // For a side that was not requested, unsupported requested sides are stopped
                    // outright.
                    UpdateSupportedSide();
                }
            }
        }

        private async void RealTimeRunner_RunningStateChanged(object sender, EventArgs e)
        {
            var runner = sender as IRealTimeDataRunner;

            // We need to force Monaural here as the sender could be different if trying to run on monaural.
            var side = _realTimeDataRunners.GetTrueSide(r => r == sender).ForceMonaural(Side.Monaural);

            Log.Debug($"RealTimeDataRunner running state changed for {side} to {runner.IsRunning}");

            if (runner.IsRunning)
            {
                _realTimeStatus[side] = RealTimeStatus.Running;

                // Data subscription follows the running state, subscribing on start and
                // unsubscribing on stop, so a runner is never subscribed while stopped by this
                // handler.
                runner.RealTimeDataAvailable += RealTimeRunner_RealTimeDataAvailable;
            }
            else
            {
                runner.RealTimeDataAvailable -= RealTimeRunner_RealTimeDataAvailable;

                // Only a running status is reset; a Paused status set by StopRealTime is kept so a
                // later reconnect or resume can restart the side.
                if (_realTimeStatus[side].IsRunning())
                {
                    _realTimeStatus[side] = RealTimeStatus.NotRunning;
                }

                var instrument = _fittingInstruments[side];

                // Only when the link is still believed live is a runner error rechecked against
                // the real connection status.
                if (instrument.CanCommunicateWithLiveInstrument)
                {
                    if (runner.ExceptionOccurred)
                    {
                        // It is possible that the RealTimeDataRunner has stopped running due to a GetData() failure, while we are still considered connected.
                        // This could be due to an error calling EnvironInfo or some other command that has us thinking we are onboard.
                        var status = await instrument.CommServices.CommunicationsManager.GetDeviceModel(side)
                            .InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync().ConfigureAwait(false);

                        // The RealTimeDataRunner only stops due to an exception after MaxConsecGetDataErrors has been reached.
                        // This could indicate a prior issue with communication.
                        // Resetting the state allows us to start in the "Off Board" state.
                        // This allows the user to re-try real time data without starting a communications session and navigating away.

                        if (status != InstrumentConnectionStatus.OnboardConnected)
                        {
                            Log.Debug($"RealTimeDataRunner running stopped due to disconnect. Forcing Live Disconnected mode for {side}");
                            instrument.CommServices.CommunicationsManager.ForceLiveDisconnectedMode(side);
                        }
                    }
                }

                // Handle the tinnitus resume if live tinnitus preset was activated during the real time session
                if (instrument.TinnitusManager.IsStimulusEnabledInAnyPreset())
                {
                    await instrument.TinnitusManager.TinnitusPlayPauseManager.EndGlobalTinnitusPauseAsync().ConfigureAwait(false);
                }
            }
        }

        private void RealTimeRunner_RealTimeDataAvailable(object sender, RealTimeDataAvailableEventArgs e)
        {
            _lastReadRealTimeData[e.Side] = e.RealTimeData;
            // The latest data is stored right away on the calling thread, while subscribers are
            // notified through the begin invoker.
            _beginInvoker.BeginInvoke(() =>
            {
                _realTimeDataAvailable?.Invoke(this, e);
            });
        }

        private async Task<bool> StartRealTimeAsync(Side side)
        {
            Log.Debug($"Attempting to Start real time data for {side}");

            if (_realTimeDataRunners[side].IsRunning)
            {
                Log.Debug($"Real time data runner is already running for {side}");
                return true;
            }

            // A paused side only starts once every pause reason is cleared; Paused with
            // PauseReason.None falls through and may start.
            if (_realTimeStatus[side] == RealTimeStatus.Paused && _pauseReasons[side] != PauseReason.None)
            {
                Log.Debug($"Attempt failed as real time data is paused for {side}");
                return false;
            }

            if (_realTimeSupportedInCurrentStateSide.IsSideIncluded(side) && _realTimeDataRunners[side].CanStartRealTimeData)
            {
                // The side is marked requested before the start attempt so that a disconnect
                // arriving meanwhile is treated as stopping a requested side; the failure path
                // below removes it again.
                _realTimeRequestedSide.Add(side);
                
                var fittingInstrument = _fittingInstruments[side];

                if (fittingInstrument.TinnitusManager.IsStimulusEnabledInAnyPreset())
                {
                    await fittingInstrument.TinnitusManager.TinnitusPlayPauseManager.StartGlobalTinnitusPauseAsync(false).ConfigureAwait(false);
                }

                // One token source is shared by both sides, so StopAllRealTimeRequests cancels
                // every runner at once; it is created lazily and reset to null after cancelling.
                if (_masterRealTimeTokenSource == null)
                {
                    _masterRealTimeTokenSource = new CancellationTokenSource();
                }
                
                _realTimeDataRunners[side].StartRealTimeData(_masterRealTimeTokenSource.Token);

                // We don't know for sure if this was successful so sometimes we need to check for a failure.
                if (_realTimeDataRunners[side].IsRunning)
                {
                    return true;
                }
            }

            // Log something to indicate starting fails.
            Log.Info($"Attempt to start Real time data failed for {side}");
                
            _realTimeRequestedSide.Remove(side);
            _realTimeStatus[side] = RealTimeStatus.NotRunning;
            return false;
        }

        private void StopRealTime(Side side, bool isPausing = false)
        {
            var action = isPausing ? "pause" : "stop";
            Log.Debug($"Attempting to {action} real time data for {side}");

            // Real time data is switched off on the device before the runner is stopped; a missing
            // device model is skipped.
            _communicationsManager.GetDeviceModel(side)?.SetRTDOn(false);
            _realTimeDataRunners[side].RealTimeDataAvailable -= RealTimeRunner_RealTimeDataAvailable;

            if (isPausing)
            {
                // Pausing keeps the side requested; only a full stop removes it.
                _realTimeStatus[side] = RealTimeStatus.Paused;
            }
            else
            {
                _realTimeRequestedSide.Remove(side);
            }

            if (_realTimeDataRunners[side].IsRunning)
            {
                _realTimeDataRunners[side].StopRealTimeData();
            }
        }

        /// <summary>
        /// Causes the sides that had real time active before the pause to resume if the side is being considered.
        /// </summary>
        /// <param name="resumeSide">The side being considered to resume. The Right and the Left will only be attempting to resume the side that it originally was before being paused.
        /// Monaural is a special value in this parameter and will cause both sides to attempt to resume.
        /// </param>
        /// <param name="onlyImpactProvidedSides">If Monaural isn't being considered this true means we will only consider the side that is passed in otherwise we will consider both sides. The result of each side choice it explained below.
        /// True: resumeSide = Left - Only attempts to resume left. resumeSide = Right - Only attempts to resume right. resumeSide = Monaural -Will attempt to resume both sides.
        /// False: resumeSide = Left -Will attempts to resume left but the right side will be impacted too because the resumeSide could intersect. resumeSide = Right - Will attempts to resume right but the left side will be impacted too because the resumeSide could intersect. resumeSide = Monaural -Will attempt to resume both sides.
        /// </param>
        private void ResumeRealTimeData(FittingSide resumeSide, bool onlyImpactProvidedSides)
        {
            // Nothing is done unless at least one side is Paused, so a resume with nothing paused
            // leaves all state untouched.
            if (_realTimeStatus.Any(x => x == RealTimeStatus.Paused))
            {
                // We want to impact the left or right side specified in the resumeSide. We want to impact both left and right if resumeSide is monaural.
                foreach (var side in (onlyImpactProvidedSides ? resumeSide : FittingSide.Binaural).GetSingleDormerex2SideIterator())
                {
                    // A side still paused for a disconnect or an outstanding pause request is left
                    // alone here; only a side with no remaining reason is resumed or cleared.
                    if (_pauseReasons[side] == PauseReason.None)
                    {
                        // Only resume if right and never paused because of disconnect.
                        if (resumeSide.IsSideIncluded(side) && _realTimeStatus[side] == RealTimeStatus.Paused)
                        {
                            // Discarded on purpose; a failed start clears its own requested flag
                            // and status inside StartRealTimeAsync.
                            _ = StartRealTimeAsync(side); // We don't need to care about whether this starts or not. 
                        }
                        else if (_realTimeStatus[side] == RealTimeStatus.Paused)
                        {
                            _realTimeRequestedSide.Remove(side);
                            _realTimeStatus[side] = RealTimeStatus.NotRunning;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Subscribers are held through weak multicast delegates, so this manager does not keep
        /// them alive.
        /// </summary>
        [WeakEvent("_realTimeSupportedSideChanged")]
        public event EventHandler RealTimeSupportedSideChanged
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(ref _realTimeSupportedSideChanged, value);
            }
            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(ref _realTimeSupportedSideChanged, value);
            }
        }

        private WeakMulticastDelegate<EventHandler> _realTimeSupportedSideChanged;

        [WeakEvent("_realTimeDataAvailable")]
        public event RealTimeDataAvailableHandler RealTimeDataAvailable
        {
            add
            {
                WeakMulticastDelegate<RealTimeDataAvailableHandler>.Add(ref _realTimeDataAvailable, value);
            }
            remove
            {
                WeakMulticastDelegate<RealTimeDataAvailableHandler>.Remove(ref _realTimeDataAvailable, value);
            }
        }
        private WeakMulticastDelegate<RealTimeDataAvailableHandler> _realTimeDataAvailable;

        #region IDisposable Support
        private bool _disposed;
        private bool _disposing;
        /// <summary>
        /// Flags can combine, so a side may be paused for a user request and a disconnect together,
        /// and each reason is cleared on its own.
        /// </summary>
        [Flags]
        private enum PauseReason
        {
            None = 0,
            PauseRequested = 1 << 0, // PauseRequested means that the real time flow is paused for a while - we don't want to generate data.
            Disconnected = 1 << 1, // Disconnected means that the data will be automatically generated, but not available because of disconnection.
        }

        public void Dispose()
        {
            // The _disposing flag guards against re-entry, so a second call does nothing.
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
                IsLiveRealTimeDataSupported = false;
                IsRealTimeFeatureSupported = false;

                foreach (var fittingInstrument in _fittingInstruments)
                {
                    fittingInstrument.InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectionStatusChanged;
                    fittingInstrument.CurrentPresetChanged -= RealTimeManager_CurrentPresetChanged;
                }

                foreach (var environmentFeature in _environmentsFeatures)
                {
                    foreach (var preset in environmentFeature.FeaturePresets)
                    {
                        preset.Environment.PositionChanged -= Environment_PositionChanged;
                    }
                }

                foreach (var audioInputFeature in _audioInputFeatures)
                {
                    foreach (var preset in audioInputFeature.FeaturePresets)
                    {
                        preset.SignalConfigurationMode.PositionChanged -= SignalConfigurationMode_PositionChanged;
                    }
                }

                // Requests are stopped before runner handlers are detached, so runner state
                // changes can still be handled while stopping.
                StopAllRealTimeRequests();

                foreach (var runner in _realTimeDataRunners)
                {
                    runner.RunningStateChanged -= RealTimeRunner_RunningStateChanged;
                }

                // The pairs are cleared after unsubscribing, since the unsubscribe loops above
                // read them.
                _realTimeDataRunners.Left = null;
                _realTimeDataRunners.Right = null;

                _fittingInstruments.Left = null;
                _fittingInstruments.Right = null;

                _environmentsFeatures.Left = null;
                _environmentsFeatures.Right = null;

                _isSupportedFittingType = false;
            }

            _disposed = true;
        }
        #endregion
    }
}
