using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    /// <summary>
    /// Setters only stage a pending value through SetPending*, while getters read the stored
    /// preference, so a value just set may not read back until the pending change is applied.
    /// </summary>
    public class AutoRealEarAccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        /// <summary>
        /// Chooses whether the network is scanned for real-ear measurement devices at all.
        /// </summary>
        public bool ScanNetworkForVerifits
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.UserPreferenceAutoRealEarScanNetworkForVerifits); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.UserPreferenceAutoRealEarScanNetworkForVerifits, value); }
        }
        /// <summary>
        /// Start and end of the scanned address range, stored as plain strings with no format check
        /// here.
        /// </summary>
        public string IPAddressFrom
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.UserPreferenceAutoRealEarIPAddressFrom); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.UserPreferenceAutoRealEarIPAddressFrom, value); }
        }
        public string IPAddressTo
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.UserPreferenceAutoRealEarIPAddressTo); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.UserPreferenceAutoRealEarIPAddressTo, value); }
        }
    }
}
