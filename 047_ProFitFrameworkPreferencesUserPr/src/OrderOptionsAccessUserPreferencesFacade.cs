/*
 * Exposes three graph display preferences as typed properties over UserPrefManager, using the same
 * UserPreference keys as the matching properties in GeneralAccessUserPreferencesFacade; getters
 * read the stored value and setters stage a pending one.
 */
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class OrderOptionsAccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        public bool DisplayThresholdsOnSplGraph
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayThresholdsOnSplGraph); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayThresholdsOnSplGraph, value); }
        }

        public bool DisplayShadingOnSplGraph
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayShadingOnSplGraph); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayShadingOnSplGraph, value); }
        }

        /// <summary>
        /// Raw integer only; there is no enum view here, unlike DefaultGraphicalViewAsEnum in
        /// GeneralAccessUserPreferencesFacade.
        /// </summary>
        public int DefaultGraphicalView
        {
            get { return UserPrefManager.GetIntPreference(UserPreference.DefaultGraphicalView); }
            set { UserPrefManager.SetPendingIntPreference(UserPreference.DefaultGraphicalView, value); }
        }
    }
}
