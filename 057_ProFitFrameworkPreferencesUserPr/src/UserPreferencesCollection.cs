using System.Collections.ObjectModel;

namespace ProFit.Framework.Preferences.UserPreferences
{
    /// <summary>
    /// A list of preferences, such as those changed in one batch or those a facade watches.
    /// </summary>
    public class UserPreferencesCollection : Collection<UserPreference>
    {
    }
}
