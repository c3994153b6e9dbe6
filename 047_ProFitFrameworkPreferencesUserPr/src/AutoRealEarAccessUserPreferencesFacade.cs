/*
 * Exposes three auto real-ear preferences as typed properties over UserPrefManager: a flag for
 * scanning the network for Verifits, and the start and end of an IP address range. Getters read
 * the current value, while setters only stage a pending value through the SetPending methods, so
 * nothing is written straight away.
 */
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class AutoRealEarAccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        public bool ScanNetworkForVerifits
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.AutoREMScanForVerifits); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.AutoREMScanForVerifits, value); }
        }
        public string IPAddressFrom
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.AutoREMIPAddressFrom); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.AutoREMIPAddressFrom, value); }
        }
        public string IPAddressTo
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.AutoREMIPAddressTo); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.AutoREMIPAddressTo, value); }
        }
    }
}
