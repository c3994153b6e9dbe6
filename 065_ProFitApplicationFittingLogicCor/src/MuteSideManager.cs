using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Environments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using Shared.Framework.Components;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore
{
    public class MuteSideManager
    {
        private readonly IFittingInstrument _fittingInstrument;
        private bool _instrumentMuted;
        private bool _muteEnabled;
        private WeakMulticastDelegate<EventHandler> _muteEnabledChanged;
        private bool _doExternalOverride;
        private bool _externalOverrideEnabledState;
        private IVirtualHearingAid _vha;
        private WeakMulticastDelegate<EventHandler> _muteActiveChanged;

        public MuteSideManager(IFittingInstrument fittingInstrument)
        {
            this._fittingInstrument = fittingInstrument;
        }

        private ISideConnectionStatusServices ConnectionStatus => _fittingInstrument.SideCommServices.GetInterface<ISideConnectionStatusServices>();
        private IFittingInstrumentMuteServices FittingInstrumentMuteServices => _fittingInstrument.SideCommServices.TryGetInterface<IFittingInstrumentMuteServices>();

        public void BindToInstrument(IVirtualHearingAid vha)
        {
            // Unbinding first keeps handlers from being attached twice when this is called again
            // for a new aid.
            UnBindFromInstrument();

            this._vha = vha;

            // The last known instrument mute state is read only for a live source that offers mute
            // services; otherwise the cached value is kept.
            if (_fittingInstrument.Source == FittingInstrumentSource.Live && FittingInstrumentMuteServices != null)
            {
                this._instrumentMuted = FittingInstrumentMuteServices.LastKnownMuteState;
            }

            // MuteActive is seeded from the instrument before the environment check and the
            // preference are applied, which may change it again.
            MuteActive = _instrumentMuted;

            BindToInstrumentEvents(this._vha);

            UpdateMuteStatusForCurrentEnvironment();

            // Binding ends by applying the user's automatic-mute preference through SetMuteState,
            // which does nothing unless the source is live and muting is enabled.
            var generalAccessUserPreferencesFacade = new GeneralAccessUserPreferencesFacade();
            SetMuteState(generalAccessUserPreferencesFacade.MuteDevicesAutomatically);
        }

        public void BindToInstrumentEvents(IVirtualHearingAid vha)
        {
            if (null != vha)
            {
                var environments = vha.GetComponent<IEnvironmentsService>();
                environments.RefreshMuteStatus += MuteSideManager_RefreshMuteStatus;
            }

            _fittingInstrument.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;
            _fittingInstrument.InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectionStatusChanged;
        }

        private void FittingInstrument_InstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            // On reconnect the user's mute choice is sent again with force, because the instrument
            // state may differ from the cached _instrumentMuted.
            if (e.NewStatus == InstrumentConnectionStatus.Connected)
            {
                // InstrumentConnectionStatus already takes/waites on instrument setup being complete before notifying us.
                SetMuteState(MuteActive, forceSet: true);
            }
        }

        private void MuteSideManager_RefreshMuteStatus(object sender, EventArgs e)
        {
            UpdateMuteStatusForCurrentEnvironment();
        }

        public void UnBindFromInstrument()
        {
            UnBindFromInstrumentEvents();
        }

        public void UnBindFromInstrumentEvents()
        {
            if (null != _vha)
            {
                var environments = _vha.GetComponent<IEnvironmentsService>();
                environments.RefreshMuteStatus -= MuteSideManager_RefreshMuteStatus;
            }

            _fittingInstrument.InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectionStatusChanged;
            _fittingInstrument.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
        }

        [WeakEvent("_muteEnabledChanged")]
        public event EventHandler MuteEnabledChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _muteEnabledChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _muteEnabledChanged, value); }
        }

        /// <summary>
        ///     This property is a bit confusing. It does not indicate if the mute is allowed or not. There are times when
        ///     the HA is always muted. That same time we don't know the state of the mute so we will say it IS muted while
        ///     in that state. The MuteEnabled property takes this into account.
        /// </summary>
        public bool MuteActive { get; private set; }

        public bool MuteEnabled
        {
            get => _muteEnabled;

            set
            {
                // Don't allow them to unmute the aid when its remote
                var muteEnabled = IsRemoteFitting() == false && (_doExternalOverride ? _externalOverrideEnabledState : value);
                // MuteEnabledChanged is raised only on a real change, so repeated assignments with
                // the same result stay silent.
                if (muteEnabled != _muteEnabled)
                {
                    _muteEnabled = muteEnabled;
                    _muteEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The override is stored even when not live, so a later MuteEnabled assignment still
        /// applies it.
        /// </summary>
        public void SetExternalMuteEnabledOverride(bool externalOverrideEnabledState, bool doExternalOverride)
        {
            this._doExternalOverride = doExternalOverride;
            this._externalOverrideEnabledState = externalOverrideEnabledState;

            // MuteEnabled is refreshed straight away only for live, non-remote fitting.
            if (IsLive() && !IsRemoteFitting())
            {
                MuteEnabled = externalOverrideEnabledState;
            }
        }

        [WeakEvent("_muteActiveChanged")]
        public event EventHandler MuteActiveChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _muteActiveChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _muteActiveChanged, value); }
        }

        /// <summary>
        /// Call this method whenever a change is made to The number of programs in environment chains.
        /// Actually because an Environment cannot mix live and non-live we can avoid updating when mixing of the remote inputs is enabled or disabled because mute is only used for live Fitting
        /// and is disabled for Remote Fitting
        /// </summary>
        public void UpdateMuteOnCurrentPresetChange()
        {
            UpdateMuteStatusForCurrentEnvironment();
        }

        private bool IsLiveAndConnected()
        {
            return IsLive() && _fittingInstrument.CanCommunicateWithLiveInstrument;
        }

        private bool IsLive()
        {
            return _fittingInstrument.Source.IsLiveOrCloud();
        }

        private bool IsRemoteFitting()
        {
            return _fittingInstrument.Source == FittingInstrumentSource.Cloud;
        }

        /// <summary>
        /// Cloud fitting returns at once and leaves the mute state and MuteEnabled untouched.
        /// </summary>
        private void UpdateMuteStatusForCurrentEnvironment()
        {
            if (IsRemoteFitting())
            {
                return;
            }

            if (IsLiveAndConnected())
            {
                // Only the current preset's environment decides mute here: a Disabled environment
                // forces the aid muted and locks the mute control, and any other environment
                // unlocks it.
                var presetEnv = PresetUtils.GetPresetEnvironment(_vha, _fittingInstrument.CurrentPresetIndex);

                if (presetEnv.Equals(EnvironmentName.Disabled))
                {
                    MuteEnabled = false;
                    if (!_instrumentMuted)
                    {
                        // _instrumentMuted is set only when the instrument accepts the request, so
                        // a failed attempt is retried on the next refresh.
                        if (AttemptSetMuteState(true))
                        {
                            _instrumentMuted = true;
                        }
                    }
                }
                else
                {
                    MuteEnabled = true;
                    // Unmuting is attempted only when the user has not asked for mute (MuteActive
                    // false), so leaving a Disabled environment does not override a user mute.
                    if (_instrumentMuted && !MuteActive)
                    {
                        // we can only unmute if the aid is not muted via compliance
                        if (AttemptSetMuteState(false))
                        {
                            _instrumentMuted = false;
                            MuteActive = false;
                        }
                    }
                }
            }
            else
            {
                // Live fitting whose instrument is no longer connected, and not already exiting,
                // is switched into live-disconnected mode before the mute control is locked.
                if (ConnectionStatus.IsInLiveFitting && !ConnectionStatus.InstrumentIsConnected && !ConnectionStatus.IsExitLiveFittingInProgress)
                {
                    ConnectionStatus.ForceLiveDisconnectedMode();
                }

                MuteEnabled = false;
            }
        }

        private void FittingInstrument_LiveDisconnectedModeChanged(object sender, EventArgs e)
        {
            UpdateMuteStatusForCurrentEnvironment();
        }

        /// <summary>
        ///     <para>
        ///         Use this method to determine the current state of the Instrument Mute
        ///     </para>
        /// </summary>
        public bool InstrumentMuted => _instrumentMuted;

        /// <summary>
        ///     This method mute or unmute the instrument based upon the value of the boolean parameter.
        /// </summary>
        /// <param name="mute">Determine if we will mute or unmute.</param>
        /// <param name="forceSet">
        ///     Setting this true will force the update of the mute regardless of the mute active (ignoring the
        ///     state we last knew about instead of actually getting it from the virtual aid).
        /// </param>
        public void SetMuteState(bool mute, bool forceSet = false)
        {
            if (IsLive())
            {
                bool oldMuteActiveValue = MuteActive;

                // Without force, a disabled mute control turns the call into a logged no-op.
                if (!forceSet && !MuteEnabled)
                {
                    Logger.Common().Debug(nameof(MuteSideManager), $"SetMuteState: No Mute Operation will occur because forceSet and MuteEnabled are both false. Mute = {mute.ToString()}");
                }

                if (forceSet || MuteEnabled)
                {
                    // MuteActive follows the request even when the instrument call fails, while
                    // _instrumentMuted changes only on success, so the two can differ until the
                    // next attempt.
                    if (AttemptSetMuteState(mute, forceSet))
                    {
                        _instrumentMuted = mute;
                    }
                    MuteActive = mute;
                }

                // MuteActiveChanged is raised only when MuteActive actually changed during this
                // call.
                if (oldMuteActiveValue != MuteActive)
                {
                    _muteActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///     <para>
        ///         Makes the actual call to the VHA to mute or unmute the instrument.
        ///     </para>
        /// </summary>
        /// <param name="mute">True to mute the fitting instrument. False to unmute the fitting instrument.</param>
        /// <param name="force">True to force the mute | unmute call to the fitting instrument.</param>
        private bool AttemptSetMuteState(bool mute, bool force = false)
        {
            // Without force, a request matching the cached state counts as success and sends
            // nothing to the instrument.
            if (!force && mute == _instrumentMuted)
            {
                Logger.Common().Debug(nameof(MuteSideManager), $"AttemptSetMuteState: No Mute Operation will occur because forceSet and MuteEnabled are both false. Mute = {mute.ToString()}");
                return true;
            }

            // With no mute services available the attempt reports failure.
            return FittingInstrumentMuteServices?.AttemptSetMuteState(mute, force) ?? false;
        }

        /// <summary>
        /// Sends and event to subscribers that the Mute status has changed.
        /// </summary>
        public void RefreshMuteStatus()
        {
            _muteActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetMicrophoneMuteState(bool mute)
        {
            var communicationsManager = _fittingInstrument.CommServices.CommunicationsManager;
            // With no task runner the microphone request is dropped silently.
            if (null != communicationsManager.TaskRunner)
            {
                var task = new TaskMuteMicrophoneOnly(_fittingInstrument.Side, mute);
                communicationsManager.TaskRunner.ExecuteTask(task);
            }
        }
    }
}
