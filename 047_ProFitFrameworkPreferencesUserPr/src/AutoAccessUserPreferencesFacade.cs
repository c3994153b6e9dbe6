/*
 * Adds no members; it only inherits the delegate-backed facade as it stands.
 */
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class AutoAccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
    }
}
