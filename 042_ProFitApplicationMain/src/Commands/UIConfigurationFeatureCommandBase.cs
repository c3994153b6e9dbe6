/*
 * Adds optional UI configuration feature filtering to a button command. With no feature, it is
 * always available. Otherwise, availability follows UIConfigurationManager's support for that
 * feature.
 */
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Commands
{
    /// <summary>
    /// A base class of button commands with possible UIConfiguration feature filtering.
    /// </summary>
    public abstract class UIConfigurationFeatureCommandBase : ButtonCommandBase
    {
        #region Fields

        UIConfigurationFeature? _feature;

        #endregion

        #region Constructors

        protected UIConfigurationFeatureCommandBase(UIActionCategory uiActionCategory,
            UIConfigurationFeature? uiConfigurationFeature)
            : base(uiActionCategory)
        {
            _feature = uiConfigurationFeature;
            // Only commands with a feature listen for preference changes, since without one
            // availability never varies.
            if (_feature != null)
            { UserPreferencesManagerProxy.Manager.UserPreferenceChanged += OnUserPreferenceChanged; }
        }

        private void OnUserPreferenceChanged(UserPreference userPreference)
        {
            // Only a change to the UserInterfaceExperience preference raises the IsAvailable
            // notification.
            if (userPreference == UserPreference.UserInterfaceExperience)
            { OnPropertyChanged("IsAvailable"); }
        }

        #endregion

        #region Overrides

        public override bool IsAvailable => (_feature == null) || UIConfigurationManager.SupportsUIConfigurationFeature(_feature.Value);

        #endregion
    }
}
