/*
 * Exposes another set of user preferences as typed properties over UserPrefManager, covering audio
 * and video sources, fine-tuning and streaming view defaults, session notes, video blur and
 * navigation menu pinning; setters stage pending values. Unlike the other facades, its two change
 * events use plain EventHandler, backed by WeakMulticastDelegate fields. The constructor adds
 * PinNavMenu and SessionNotesIncludeHearingAidInfo to UserPreferencesToMonitor. The
 * OnMonitoredPreferencesChanged override checks those two keys and raises the matching event for
 * each one that changed, so changes to the other properties raise nothing from this class.
 */
using System.Collections.Generic;
using Shared.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Components;
using System;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class HiddenUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        /// <summary>
        /// Backing store for PinNavMenuChanged; the WeakEventAttribute on that event names this
        /// field by string, so renaming the field means updating the string as well.
        /// </summary>
        WeakMulticastDelegate<EventHandler> _pinNavMenuChanged;
        WeakMulticastDelegate<EventHandler> _sessionNotesIncludeHearingAidInformationChanged;

        [WeakEventAttribute("_pinNavMenuChanged")]
        public event EventHandler PinNavMenuChanged
        {
            // Add and Remove take the field by ref, so they can assign it; handlers go through the
            // WeakMulticastDelegate type rather than a plain delegate +=.
            add { WeakMulticastDelegate<EventHandler>.Add(ref _pinNavMenuChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _pinNavMenuChanged, value); }
        }

        [WeakEventAttribute("_sessionNotesIncludeHearingAidInformationChanged")]
        public event EventHandler SessionNotesIncludeHearingAidInformationChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _sessionNotesIncludeHearingAidInformationChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _sessionNotesIncludeHearingAidInformationChanged, value); }
        }

        #region
        /// <summary>
        /// The base implementation runs first, so its handling completes before these events fire;
        /// both events can fire in one call, with PinNavMenu's first.
        /// </summary>
        protected override void OnMonitoredPreferencesChanged()
        {
            base.OnMonitoredPreferencesChanged();

            if (HasUserPreferenceChanged(UserPreference.PinNavMenu))
            {
                // The ?. skips the call while the field is still null; EventArgs.Empty carries no
                // data, so handlers read PinNavMenu themselves.
                _pinNavMenuChanged?.Invoke(this, EventArgs.Empty);
            }

            if (HasUserPreferenceChanged(UserPreference.SessionNotesIncludeHearingAidInfo))
            {
                _sessionNotesIncludeHearingAidInformationChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
        #region PreferenceNames

        /// <summary>
        /// Adds exactly the two keys that OnMonitoredPreferencesChanged checks; none of the other
        /// properties in this class are added.
        /// </summary>
        public HiddenUserPreferencesFacade()
        {
            UserPreferencesToMonitor.Add(UserPreference.PinNavMenu);
            UserPreferencesToMonitor.Add(UserPreference.SessionNotesIncludeHearingAidInfo);
        }

        public bool PinNavMenu
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.PinNavMenu); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.PinNavMenu, value); }
        }

        public string DefaultAudioSource
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.DefaultAudioSource); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.DefaultAudioSource, value); }
        }

        public string DefaultVideoSource
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.DefaultVideoSource); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.DefaultVideoSource, value); }
        }

        public string DefaultAudioOutputDevice
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.DefaultAudioOutputDevice); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.DefaultAudioOutputDevice, value); }
        }

        public bool DefaultFineTuningToAdvancedView
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DefaultFineTuningToAdvancedView); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DefaultFineTuningToAdvancedView, value); }
        }
        public bool DefaultFineTuningForOpal2TablesVsSliders
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DefaultFineTuningForOpal2TablesVsSliders); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DefaultFineTuningForOpal2TablesVsSliders, value); }
        }

        public bool DefaultFeedbackCancellerOptimizeAcousticModel
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DefaultFeedbackCancellerOptimizeAcousticModel); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DefaultFeedbackCancellerOptimizeAcousticModel, value); }
        }

        public bool DefaultStreamingFineTuningSlidersView
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DefaultStreamingFineTuningSlidersView); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DefaultStreamingFineTuningSlidersView, value); }
        }

        public bool DefaultStreamingIsQuickFit
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DefaultStreamingIsQuickFit); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DefaultStreamingIsQuickFit, value); }
        }

        public string SessionNotesExportPath
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.SessionNotesExportPath); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.SessionNotesExportPath, value); }
        }

        /// <summary>
        /// Reads and writes the same SessionNotesIncludeHearingAidInfo key that the constructor
        /// monitors and the override checks.
        /// </summary>
        public bool SessionNotesIncludeHearingAidInformation
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.SessionNotesIncludeHearingAidInfo); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.SessionNotesIncludeHearingAidInfo, value); }
        }

        public bool SRPVideoBackgroundBlur
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.SRPVideoBackgroundBlur); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.SRPVideoBackgroundBlur, value); }
        }
        #endregion
    }
}
