/*
 * Exposes the on-demand URL preference, which only takes effect when the translation context's
 * current target audience is "VA" in any letter case. When the audience does not match, or the
 * stored URL is empty, the getter returns a configured redirect URL for the on-demand page built
 * with the displayed version. Setting the URL for another audience throws NotSupportedException.
 * OnDemandUrlChanged registers handlers for the OnDemandURL key through getMyDelegate.
 */
using System;
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class OnDemandUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        public bool IsOnDemandUrlUserPrefAvailable
        {
            // Compares TranslationContext.CurrentTargetAudience, not the TargetAudience user
            // preference, using invariant-culture ignore-case comparison.
            get { return String.Compare(ProFit.Framework.Components.TranslationContext.CurrentTargetAudience,"VA",StringComparison.InvariantCultureIgnoreCase) == 0; }
        }

        public string OnDemandUrl
        {
            get
            {
                if (!IsOnDemandUrlUserPrefAvailable || UserPrefManager.GetStringPreference(UserPreference.OnDemandURL).Length == 0)
                {
                    return ProFit.Framework.Configuration.AppConfigSettings.GetInspireRedirectUrlWithParameters("AudiologyOnDemand.aspx", ProFit.Framework.Configuration.VersionNumberProvider.Instance.ProFitDisplayVersion);
                }
                else
                {
                    return UserPrefManager.GetStringPreference(UserPreference.OnDemandURL);
                }
            }
            set
            {
                // The guard runs before the write, so nothing is staged when the audience is not
                // "VA".
                if (!IsOnDemandUrlUserPrefAvailable)
                    throw new NotSupportedException("OnDemandUrl set property not supported by current target audience: " + ProFit.Framework.Components.TranslationContext.CurrentTargetAudience);

                UserPrefManager.SetPendingStringPreference(UserPreference.OnDemandURL, value);
            }
        }

        public event UserPreferenceChangedEventHandler OnDemandUrlChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.OnDemandURL).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.OnDemandURL).m_handler -= value;
            }
        }
    }
}
