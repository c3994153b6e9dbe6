using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class DSLv5UserPreferencesFacade : DSLv5AccessUserPreferencesFacade
    {
        #region Constructors

        public DSLv5UserPreferencesFacade ()
        {
        }

        #endregion

        #region Change Event Firing
        /// <summary>
        /// Handlers are attached to the shared per-preference delegate for DSLv5Audiometry instead
        /// of to a field on this object.
        /// </summary>
        public event UserPreferenceChangedEventHandler TransducerTypeChanged
        {
            add
            {
                MyDelegate myDelegate = getMyDelegate (UserPreference.DSLv5Audiometry);
                myDelegate.m_handler += value;
            }
            remove
            {
                MyDelegate myDelegate = getMyDelegate (UserPreference.DSLv5Audiometry);
                myDelegate.m_handler -= value;
            }
        }

        /// <summary>
        /// Subscribers are notified through the DSLv5UsenHL preference delegate.
        /// </summary>
        public event UserPreferenceChangedEventHandler ABR_nHL_eHLChanged
        {
            add
            {
                MyDelegate myDelegate = getMyDelegate (UserPreference.DSLv5UsenHL);
                myDelegate.m_handler += value;
            }
            remove
            {
                MyDelegate myDelegate = getMyDelegate (UserPreference.DSLv5UsenHL);
                myDelegate.m_handler -= value;
            }
        }

        #region nHLeHL
        /// <summary>
        /// Subscribers are notified through the DSLv5nHLeHLConversion preference delegate, the same
        /// preference the conversion XML is written to.
        /// </summary>
        public event UserPreferenceChangedEventHandler nHLeHLConversionChanged
        {
            add
            {
                MyDelegate myDelegate = getMyDelegate (UserPreference.DSLv5nHLeHLConversion);
                myDelegate.m_handler += value;
            }
            remove
            {
                MyDelegate myDelegate = getMyDelegate (UserPreference.DSLv5nHLeHLConversion);
                myDelegate.m_handler -= value;
            }
        }
        #endregion
        #endregion
    }
}
