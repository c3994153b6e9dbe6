/*
 * Adds change events to the general preferences facade. Each event has custom add and remove
 * accessors that fetch the delegate holder for a UserPreference key through getMyDelegate and
 * combine the handler into, or out of, its m_handler field. The subscriber lists therefore live in
 * the base class's per-key state, not in fields of this class. Nothing here raises the events;
 * that is left to whatever invokes m_handler for a changed key. Removing a handler needs the same
 * delegate instance that was added, as with ordinary delegate removal.
 */
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    /// <summary>
    /// Inherits the typed properties from GeneralAccessUserPreferencesFacade, so one instance
    /// supplies both the values and their change notifications.
    /// </summary>
    public class GeneralTabUserPreferencesFacade : GeneralAccessUserPreferencesFacade
    {
        /// <summary>
        /// Event and property share the DisplayThresholdsOnSplGraph key, so handlers registered
        /// here are tied to that property's stored value.
        /// </summary>
        public event UserPreferenceChangedEventHandler DisplayThresholdsOnSplGraphChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.DisplayThresholdsOnSplGraph).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.DisplayThresholdsOnSplGraph).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler DisplayShadingOnSplGraphChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.DisplayShadingOnSplGraph).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.DisplayShadingOnSplGraph).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler DefaultGraphicalViewChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.DefaultGraphicalView).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.DefaultGraphicalView).m_handler -= value;
            }
        }

        /// <summary>
        /// Tracks the stored TargetAudience preference, which also drives IsTargetAudienceVA in the
        /// base class.
        /// </summary>
        public event UserPreferenceChangedEventHandler TargetAudienceChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.TargetAudience).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.TargetAudience).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler LocaleChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.Locale).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.Locale).m_handler -= value;
            }
        }

        /// <summary>
        /// Keyed on VoiceLanguageGeneral, the key behind the private VoiceLanguageId, so it follows
        /// the stored ID; an ID with no match still reads as the default language through
        /// VoiceLanguage.
        /// </summary>
        public event UserPreferenceChangedEventHandler VoiceLanguageChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.VoiceLanguageGeneral).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.VoiceLanguageGeneral).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler DisplayMaxOutputCurveChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.DisplayMaxOutputCurve).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.DisplayMaxOutputCurve).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler LaunchMediaPlayerAutomaticallyChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.LaunchMediaPlayerAutomatically).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.LaunchMediaPlayerAutomatically).m_handler -= value;
            }
        }
        
        /// <summary>
        /// The event name says "Devices", but the key is MuteDeviceAutomatically, the same key the
        /// inherited MuteDevicesAutomatically property reads and writes.
        /// </summary>
        public event UserPreferenceChangedEventHandler MuteDevicesAutomaticallyChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.MuteDeviceAutomatically).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.MuteDeviceAutomatically).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler ShowPatientNamesInToastChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.ShowPatientNamesInToast).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.ShowPatientNamesInToast).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler HearingAidLockCodeChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.HearingAidLockCode).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.HearingAidLockCode).m_handler -= value;
            }
        }

        /// <summary>
        /// From here down, getMyDelegate is called without base.; this class has no override of it,
        /// so both forms reach the same method. This event is keyed on
        /// SupportLeftRaiseRightLowerUserControl, the key behind DisplayLRRL.
        /// </summary>
        public event UserPreferenceChangedEventHandler DisplayLRRLChanged
        {
            add { getMyDelegate(UserPreference.SupportLeftRaiseRightLowerUserControl).m_handler += value; }

            remove { getMyDelegate(UserPreference.SupportLeftRaiseRightLowerUserControl).m_handler -= value; }
        }

        public event UserPreferenceChangedEventHandler DisplayDownUpChanged
        {
            add { getMyDelegate(UserPreference.SupportDownUpUserControl).m_handler += value; }

            remove { getMyDelegate(UserPreference.SupportDownUpUserControl).m_handler -= value; }
        }

        public event UserPreferenceChangedEventHandler DisplaySprinklerIncreaseChanged
        {
            add { getMyDelegate(UserPreference.SupportSprinklerIncreaseUserControl).m_handler += value; }

            remove { getMyDelegate(UserPreference.SupportSprinklerIncreaseUserControl).m_handler -= value; }
        }

        /// <summary>
        /// Keyed on OneWayMemoryLinking, the key behind the EnableOneWayMemoryLinking property.
        /// </summary>
        public event UserPreferenceChangedEventHandler EnableOneWayMemoryLinkingChanged
        {
            add { getMyDelegate(UserPreference.OneWayMemoryLinking).m_handler += value; }

            remove { getMyDelegate(UserPreference.OneWayMemoryLinking).m_handler -= value; }
        }

        public event UserPreferenceChangedEventHandler ApplyAutoGainAdjustChanged
        {
            add { base.getMyDelegate(UserPreference.ApplyAutoGainAdjust).m_handler += value; }

            remove { base.getMyDelegate(UserPreference.ApplyAutoGainAdjust).m_handler -= value; }
        }

        /// <summary>
        /// Keyed on RemoteCloudProgramming, the key behind the EnableRemoteCloudProgramming
        /// property.
        /// </summary>
        public event UserPreferenceChangedEventHandler EnableRemoteCloudProgrammingChanged
        {
            add { base.getMyDelegate(UserPreference.RemoteCloudProgramming).m_handler += value; }

            remove { base.getMyDelegate(UserPreference.RemoteCloudProgramming).m_handler -= value; }
        }

        public event UserPreferenceChangedEventHandler EnableHardwareAccelerationChanged
        {
            add { base.getMyDelegate(UserPreference.EnableHardwareAcceleration).m_handler += value; }
            remove { base.getMyDelegate(UserPreference.EnableHardwareAcceleration).m_handler -= value; }
        }
    }
}
