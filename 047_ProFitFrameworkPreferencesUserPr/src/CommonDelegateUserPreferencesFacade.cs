/*
 * Gives preference facades per-preference change events. A subclass asks getMyDelegate for a
 * preference's holder, which also adds the preference to UserPreferencesToMonitor. When the base
 * reports that monitored preferences changed, each changed preference that has a holder gets its
 * handlers invoked.
 */
using System;
using System.Collections;
using System.Linq;
using ProFit.Framework.Preferences.UserPreferences;
using Shared.Framework.Components;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public abstract class CommonDelegateUserPreferencesFacade : UserPreferencesFacade
    {
        #region Implementation

        /// <summary>
        /// Maps each UserPreference to its MyDelegate. Entries are only added and never removed, so
        /// a preference stays monitored for the lifetime of the facade.
        /// </summary>
        private Hashtable m_preferenceDelegates;
        public CommonDelegateUserPreferencesFacade()
        {
            m_preferenceDelegates = new Hashtable();
        }

        protected override void OnMonitoredPreferencesChanged()
        {
            base.OnMonitoredPreferencesChanged();
                
            // Trigger events for changed preferences
            foreach (UserPreference key in UserPreferencesToMonitor)
            {
                // A handler runs only for a preference that both changed and has a holder. A
                // changed monitored preference with no holder is skipped.
                if (HasUserPreferenceChanged(key))
                {
                    if (m_preferenceDelegates.Contains(key))
                        ((MyDelegate)m_preferenceDelegates[key]).OnUserPreferenceChanged();
                }
            }
        }

        /// <summary>
        /// Creates the holder lazily. The first call for a preference adds it to the monitored set
        /// and stores a new MyDelegate, and later calls return that same instance.
        /// </summary>
        protected MyDelegate getMyDelegate(UserPreference preference)
        {
            MyDelegate d = (MyDelegate)m_preferenceDelegates[preference];
            if (d == null)
            {
                UserPreferencesToMonitor.Add(preference);
                d = new MyDelegate();
                m_preferenceDelegates.Add(preference, d);
            }

            return d;
        }

        protected class MyDelegate
        {
            [WeakEvent("m_weakHandler")]
            public event UserPreferenceChangedEventHandler m_handler
            {
                add { WeakMulticastDelegate<UserPreferenceChangedEventHandler>.Add(ref m_weakHandler, value); }
                remove { WeakMulticastDelegate<UserPreferenceChangedEventHandler>.Remove(ref m_weakHandler, value); }
            }
            private WeakMulticastDelegate<UserPreferenceChangedEventHandler> m_weakHandler;

            public void OnUserPreferenceChanged()
            {
                // Guards the case where no handler has been stored in m_weakHandler.
                if (m_weakHandler != null) m_weakHandler.Invoke();
            }
        }

        public delegate void UserPreferenceChangedEventHandler();

        #endregion
    }
}
