using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    /// <summary>
    /// Class that gives access to a single shared instance of <see cref="UserPreferencesManager"/>
    /// </summary>
    public static class UserPreferencesManagerProxy
    {
        /// <summary>
        /// The manager and the locale preferences share this one services instance.
        /// </summary>
        private static readonly IUserPreferenceServices _userPreferenceServices = new UserPreferenceServices();

        private static UserPreferencesManager _manager;

        /// <summary>
        /// Created on first access and then reused; the check is not locked, so two threads reading
        /// it first at once may each build a manager.
        /// </summary>
        public static UserPreferencesManager Manager
        {
            //only load when it is necessary
            get { return _manager ?? (_manager = new UserPreferencesManager(_userPreferenceServices)); }
        }

        private static TargetAudienceLocalePreferences _targetAudienceLocalePrefs;

        public static TargetAudienceLocalePreferences TargetAudienceLocalePrefs
        {
            //only load when it is necessary
            get { return _targetAudienceLocalePrefs ?? (_targetAudienceLocalePrefs = new TargetAudienceLocalePreferences(_userPreferenceServices)); }
        }        
    }
}
