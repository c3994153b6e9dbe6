/*
 * Lets derived classes react to batches of changes in a chosen set of user preferences held by the
 * shared preferences manager. A derived class fills UserPreferencesToMonitor, and the constructor
 * hooks the manager's start, per-preference and end events. Start empties the changed set and each
 * change to a monitored preference is added to it. End then calls OnMonitoredPreferencesChanged if
 * the set is non-empty, and HasUserPreferenceChanged tells which preferences changed.
 */
using System;
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public abstract class UserPreferencesFacade
    {
        /// <summary>
        /// Shared instance taken from UserPreferencesManagerProxy, so every facade listens to the
        /// same manager's events.
        /// </summary>
        private UserPreferencesManager m_userPreferencesManager;
        private UserPreferencesCollection m_userPreferencesToMonitorCol;
        /// <summary>
        /// Monitored preferences that changed in the current Start/End batch; emptied at each
        /// Start.
        /// </summary>
        private UserPreferencesCollection m_userPreferencesChangedCol;

        public UserPreferencesFacade()
        {
            m_userPreferencesManager = UserPreferencesManagerProxy.Manager;                       
            m_userPreferencesChangedCol = new UserPreferencesCollection();
            m_userPreferencesToMonitorCol = new UserPreferencesCollection();

            m_userPreferencesManager.StartUserPreferencesChanged += new UserPreferencesManager.StartUserPreferencesChangedEventHandler(Manager_StartUserPreferencesChanged);
            m_userPreferencesManager.UserPreferenceChanged += new UserPreferencesManager.UserPreferenceChangedEventHandler(Manager_UserPreferenceChanged);
            m_userPreferencesManager.EndUserPreferencesChanged += new UserPreferencesManager.EndUserPreferencesChangedEventHandler(Manager_EndUserPreferencesChanged);
        }

        private void Manager_UserPreferenceChanged(UserPreference changedPreference)
        {            
            // With nothing monitored, nothing can be recorded, so the following End event never
            // reaches OnMonitoredPreferencesChanged.
            if (UserPreferencesToMonitor.Count == 0)
            {
                return;
            }

            //Track in the collection the changes that might affect the derived class monitored preferences
            if (m_userPreferencesToMonitorCol.Contains(changedPreference))
            {
                m_userPreferencesChangedCol.Add(changedPreference);
            }          
        }

        private void Manager_StartUserPreferencesChanged()
        {
            m_userPreferencesChangedCol.Clear();
        }

        private void Manager_EndUserPreferencesChanged()
        {
            // The callback runs once per batch, and only when at least one monitored preference
            // changed.
            if (m_userPreferencesChangedCol.Count > 0)
            {
                OnMonitoredPreferencesChanged();
            }
        }

        /// <summary>
        /// Base Method: called only if monitored preferences changed
        /// Derived class should override it
        /// </summary>
        protected virtual void OnMonitoredPreferencesChanged()
        {

        }

        /// <summary>
        /// Usefull method to check whether a user preference has changed 
        /// Derived clases should use it 
        /// </summary>
        public bool HasUserPreferenceChanged(UserPreference preference)
        {
            // The answer refers to the latest batch and stays the same until the next Start clears
            // the collection.
            return m_userPreferencesChangedCol.Contains(preference);
        }

        #region Properties

        protected UserPreferencesManager UserPrefManager
        {
            get { return m_userPreferencesManager; }
        }

        protected UserPreferencesCollection UserPreferencesToMonitor
        {
            get { return m_userPreferencesToMonitorCol; }
        }

        #endregion
    }
}
