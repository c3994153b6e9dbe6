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
        /// Handlers are attached to the shared per-preference delegate for TransducerType instead
        /// of to a field on this object.
        /// </summary>
        public event UserPreferenceChangedEventHandler TransducerTypeChanged
        {
            add
            {
                MyUserPreferenceDelegate myDelegate = getMyDelegate (UserPreference.TransducerType);
                myDelegate.m_handler += value;
            }
            remove
            {
                MyUserPreferenceDelegate myDelegate = getMyDelegate (UserPreference.TransducerType);
                myDelegate.m_handler -= value;
            }
        }

        /// <summary>
        /// Subscribers are notified through the ABR_Use_nHL preference delegate.
        /// </summary>
        public event UserPreferenceChangedEventHandler ABR_nHL_eHLChanged
        {
            add
            {
                MyUserPreferenceDelegate myDelegate = getMyDelegate (UserPreference.ABR_Use_nHL);
                myDelegate.m_handler += value;
            }
            remove
            {
                MyUserPreferenceDelegate myDelegate = getMyDelegate (UserPreference.ABR_Use_nHL);
                myDelegate.m_handler -= value;
            }
        }

        #region nHLeHL
        /// <summary>
        /// Subscribers are notified through the TestCalibrationnHLeHL preference delegate, the same
        /// preference the conversion XML is written to.
        /// </summary>
        public event UserPreferenceChangedEventHandler nHLeHLConversionChanged
        {
            add
            {
                MyUserPreferenceDelegate myDelegate = getMyDelegate (UserPreference.TestCalibrationnHLeHL);
                myDelegate.m_handler += value;
            }
            remove
            {
                MyUserPreferenceDelegate myDelegate = getMyDelegate (UserPreference.TestCalibrationnHLeHL);
                myDelegate.m_handler -= value;
            }
        }
        #endregion
        #endregion
    }
}
