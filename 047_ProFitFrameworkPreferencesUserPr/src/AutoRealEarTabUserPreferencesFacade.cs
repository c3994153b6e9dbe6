/*
 * Adds change events for the three auto real-ear preferences exposed by its base class. Each add
 * or remove fetches that preference's MyDelegate through getMyDelegate, which puts the preference
 * under monitoring on first use, so even a remove before any add starts monitoring it. Handlers
 * run from the base's change check when that preference is reported changed.
 */
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class AutoRealEarTabUserPreferencesFacade : AutoRealEarAccessUserPreferencesFacade
    {
        #region Properties which invoke events

        public event UserPreferenceChangedEventHandler ScanNetworkForVerifitsChanged
        {
            add { getMyDelegate(UserPreference.AutoREMScanForVerifits).m_handler += value; }
            remove { getMyDelegate(UserPreference.AutoREMScanForVerifits).m_handler -= value; }
        }
        public event UserPreferenceChangedEventHandler IPAddressFromChanged
        {
            add { getMyDelegate(UserPreference.AutoREMIPAddressFrom).m_handler += value; }
            remove { getMyDelegate(UserPreference.AutoREMIPAddressFrom).m_handler -= value; }
        }
        public event UserPreferenceChangedEventHandler IPAddressToChanged
        {
            add { getMyDelegate(UserPreference.AutoREMIPAddressTo).m_handler += value; }
            remove { getMyDelegate(UserPreference.AutoREMIPAddressTo).m_handler -= value; }
        }

        #endregion
    }
}
