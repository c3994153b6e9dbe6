/*
 * Adds change events for the three graph preferences of OrderOptionsAccessUserPreferencesFacade.
 * Each custom accessor adds or removes the handler on the m_handler field of the holder that
 * getMyDelegate returns for the same UserPreference key the matching base property uses. The keys
 * match those of the identically named events in GeneralTabUserPreferencesFacade.
 */
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class OrderOptionsTabUserPreferencesFacade : OrderOptionsAccessUserPreferencesFacade
    {
        /// <summary>
        /// The explicit constructor only forwards to the base constructor.
        /// </summary>
        public OrderOptionsTabUserPreferencesFacade() : base() { }

        public event UserPreferenceChangedEventHandler DisplayThresholdsOnSplGraphChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.DisplayThresholdsOnSplGraph).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.DisplayThresholdsOnSplGraph).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler DisplayShadingOnSplGraphChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.DisplayShadingOnSplGraph).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.DisplayShadingOnSplGraph).m_handler -= value;
            }
        }

        public event UserPreferenceChangedEventHandler DefaultGraphicalViewChanged
        {
            add
            {
                base.getMyDelegate(UserPreference.DefaultGraphicalView).m_handler += value;
            }
            remove
            {
                base.getMyDelegate(UserPreference.DefaultGraphicalView).m_handler -= value;
            }
        }
    }
}
