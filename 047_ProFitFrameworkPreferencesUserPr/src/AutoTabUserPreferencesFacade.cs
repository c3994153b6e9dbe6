/*
 * Adds no members; it only layers one more subclass over the automatic access facade.
 */
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class AutoTabUserPreferencesFacade : AutoAccessUserPreferencesFacade
    {
    }
}
