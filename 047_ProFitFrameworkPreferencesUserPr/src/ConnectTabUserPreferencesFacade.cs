/*
 * Adds an IgnoreSerialNumberListChanged event over the ignore-list facade. The first subscribe or
 * unsubscribe, through getMyDelegate, places the ignore list under change monitoring.
 */
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class ConnectTabUserPreferencesFacade:ConnectAccessUserPreferencesFacade
    {
        #region Properties which invoke events

        public event UserPreferenceChangedEventHandler IgnoreSerialNumberListChanged
        {
            add { getMyDelegate(UserPreference.IgnoreSerialNumberList).m_handler += value; }
            remove { getMyDelegate(UserPreference.IgnoreSerialNumberList).m_handler -= value; }
        }

        #endregion

        #region Constructors and Destructors

        public ConnectTabUserPreferencesFacade()
        {
        }

        #endregion
    }
}
