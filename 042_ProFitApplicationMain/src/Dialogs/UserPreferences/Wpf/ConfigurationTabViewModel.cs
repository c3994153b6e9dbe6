/*
 * Keeps the configuration tab's region, country, target audience, locale, voice language and
 * remote cloud programming choices, loaded from a general-tab preferences facade and written back
 * to it on apply. The selections cascade: the region picks the country options, the country picks
 * the target audience list, and the target audience picks the locale options and resets the locale
 * to that audience's default. Initialize loads values in this same order, so each later stored
 * value overrides what the earlier setters derived. ApplyChanges checks that country, target
 * audience and locale are filled in, copies only the values that differ to the facade, and then
 * commits the pending updates.
 */
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Controls.CustomMessageCore;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    public class ConfigurationTabViewModel : TabViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        private readonly GeneralTabUserPreferencesFacade _generalTabFacade;
        private readonly TargetAudienceLocalePreferences _targetAudienceLocalePrefs;
        
        private string _regionSelectedValue;
        private string _countrySelectedValue;
        private string _targetAudienceSelectedValue;
        private string _localeSelectedValue;
        private VoiceLanguageData _selectedVoiceLanguage;
        private bool _enableRemoteCloudProgramming;

        public ConfigurationTabViewModel(UserPreferencesViewModel parent) : base(parent)
        {
            _generalTabFacade = new GeneralTabUserPreferencesFacade();
            _targetAudienceLocalePrefs = UserPreferencesManagerProxy.TargetAudienceLocalePrefs;

            // Loads every selection from the facade as soon as the tab is built.
            Initialize();
        }

        public override string DisplayName => UITranslator.GetString(ProFitStringKeys.layoutDisplayNameConfigurationTab);

        public void Initialize()
        {
            // Region goes first because the country options depend on it. Country comes before
            // target audience because the country setter may auto-select an audience. Target
            // audience comes before locale because its setter replaces the locale with a default;
            // setting the stored locale last keeps it.
            RegionSelectedValue = _generalTabFacade.Region;
            InitializeCountry();
            TargetAudienceSelectedValue = _generalTabFacade.TargetAudience;
            LocaleSelectedValue = _generalTabFacade.Locale;

            SelectedVoiceLanguage = new GeneralTabUserPreferencesFacade().VoiceLanguage;
            EnableRemoteCloudProgramming = _generalTabFacade.EnableRemoteCloudProgramming;
        }

        private void InitializeCountry()
        {
            // While restoring, the value goes through the setter, which refreshes the target
            // audience list and auto-selects an audience if there is only one. Otherwise the field
            // is written directly and only the change notification is raised, so that cascade does
            // not run.
            if (_restoringToDefaults)
            {
                CountrySelectedValue = _generalTabFacade.Country;
                return;
            }
            
            _countrySelectedValue = _generalTabFacade.Country;
            OnPropertyChanged("CountrySelectedValue");
        }

        public override bool ApplyChanges()
        {
            // The checks short-circuit in this order, so only the first empty field shows its
            // warning box, and nothing is written to the facade.
            if (!CheckCountry() || !CheckTargetAudience() || !CheckLocale())
            {
                return false;
            }
            
            if (_generalTabFacade.Region != RegionSelectedValue)
            {
                _generalTabFacade.Region = RegionSelectedValue;
            }
            
            if (_generalTabFacade.Country != CountrySelectedValue)
            {
                _generalTabFacade.Country = CountrySelectedValue;
            }

            if (_generalTabFacade.TargetAudience != TargetAudienceSelectedValue)
            {
                _generalTabFacade.TargetAudience = TargetAudienceSelectedValue;
            }

            if (_generalTabFacade.Locale != LocaleSelectedValue)
            {
                _generalTabFacade.Locale = LocaleSelectedValue;
            }

            if (_generalTabFacade.VoiceLanguage != SelectedVoiceLanguage)
            {
                _generalTabFacade.VoiceLanguage = SelectedVoiceLanguage;
            }

            if (_generalTabFacade.EnableRemoteCloudProgramming != EnableRemoteCloudProgramming)
            {
                _generalTabFacade.EnableRemoteCloudProgramming = EnableRemoteCloudProgramming;
            }

            // The facade setters above only stage the values; this call commits them.
            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);
            return true;
        }

        public override void RestoreToDefaults()
        {
            try
            {
                // The flag makes InitializeCountry use the country setter. Resetting it in finally
                // means an exception in Initialize cannot leave it set.
                _restoringToDefaults = true;
                Initialize();
            }
            finally
            {
                _restoringToDefaults = false;
            }
        }

        public override UserPreferenceTab UserPreferenceType => UserPreferenceTab.Configuration;

        public DataTable RegionDataTable => _targetAudienceLocalePrefs.RegionOptions;

        public string RegionSelectedValue
        {
            get => _regionSelectedValue;

            set
            {
                // IsDirty is set on every assignment, even when SetProperty finds the value
                // unchanged, because its result is not checked.
                SetProperty(ref _regionSelectedValue, value, "RegionSelectedValue");
                OnPropertyChanged("CountryDataTable");
                OnPropertyChanged("CountrySelectedValue");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Rebuilt from the region on each read; the region setter raises its change notification
        /// so a bound list reloads.
        /// </summary>
        public DataTable CountryDataTable => _targetAudienceLocalePrefs.GetCountryOptions(_regionSelectedValue);

        public string CountrySelectedValue
        {
            get => _countrySelectedValue;

            set
            {
                SetProperty(ref _countrySelectedValue, value, "CountrySelectedValue");
                OnPropertyChanged("TargetAudiences");
                OnPropertyChanged("TargetAudienceSelectedValue");

                var targetAudiences = TargetAudiences;

                // Exactly one audience for the country selects it automatically, which also sets
                // the default locale. With zero or several audiences, the current selection is
                // left as it is.
                if (targetAudiences.Count == 1)
                {
                    TargetAudienceSelectedValue = targetAudiences[0].Name;
                }

                IsDirty = true;
            }
        }

        internal bool CheckCountry()
        {
            if (string.IsNullOrEmpty(CountrySelectedValue))
            {
                // The message is the country label and the generic empty-value text joined by a
                // space.
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_country) + " " +
                    UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_emptyValidationMessage),
                    UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_validationHeader),
                    MessageBoxButtons.OK,
                    CustomMessageBoxIcon.Warning,
                    string.Empty, null);
                return false;
            }

            return true;
        }

        public ObservableCollection<TargetAudienceOrLocale> TargetAudiences
        {
            get
            {
                bool filterTargetAudiences;
                // A missing or unparseable setting, for example "yes", counts as true. Only a
                // value that parses as false, such as "False", turns off filtering.
                if (!bool.TryParse(AppConfigSettings.GetAppSettingFromAnywhere("FilterTargetAudiences"),
                    out filterTargetAudiences))
                    filterTargetAudiences = true;

                // An empty country, or disabled filtering, gives the full list. Each read builds a
                // new collection.
                return new ObservableCollection<TargetAudienceOrLocale>(string.IsNullOrEmpty(CountrySelectedValue) || !filterTargetAudiences
                    ? _targetAudienceLocalePrefs.GetTargetAudienceList()
                    : _targetAudienceLocalePrefs.GetTargetAudienceList(CountrySelectedValue));
            }
        }

        public string TargetAudienceSelectedValue
        {
            get => _targetAudienceSelectedValue;

            set
            {
                SetProperty(ref _targetAudienceSelectedValue, value, "TargetAudienceSelectedValue");
                OnPropertyChanged("LocaleDataTable");

                // An empty audience leaves the current locale alone. Otherwise the locale field is
                // replaced directly with the audience's default, and the notification follows on
                // the next line.
                if (!string.IsNullOrEmpty(_targetAudienceSelectedValue))
                {
                    _localeSelectedValue = _targetAudienceLocalePrefs.GetDefaultLocale(_targetAudienceSelectedValue);
                }

                OnPropertyChanged("LocaleSelectedValue");
                // Remote support is read again whenever the audience changes.
                OnPropertyChanged("RemoteCloudProgrammingSupported");
                IsDirty = true;
            }
        }

        internal bool CheckTargetAudience()
        {
            if (string.IsNullOrEmpty(TargetAudienceSelectedValue))
            {
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_targetAudienceEmptyValidationMessage),
                    UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_targetAudience),
                    MessageBoxButtons.OK,
                    CustomMessageBoxIcon.Warning,
                    string.Empty, null);
                return false;
            }

            return true;
        }

        public DataTable LocaleDataTable => _targetAudienceLocalePrefs.GetLocaleOptions(_targetAudienceSelectedValue);


        public string LocaleSelectedValue
        {
            get => _localeSelectedValue;

            set
            {
                SetProperty(ref _localeSelectedValue, value, "LocaleSelectedValue");
                IsDirty = true;
            }
        }

        internal bool CheckLocale()
        {
            if (string.IsNullOrEmpty(LocaleSelectedValue))
            {
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_localeEmptyValidationMessage),
                    UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_locale),
                    MessageBoxButtons.OK,
                    CustomMessageBoxIcon.Warning,
                    string.Empty, null);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Sorted by display name each time it is read.
        /// </summary>
        public IEnumerable<VoiceLanguageData> VoiceLanguageOptions => NGDataUtils.VoiceLanguageDataCollection.OrderBy(x => x.DisplayName);

        public VoiceLanguageData SelectedVoiceLanguage
        {
            get => _selectedVoiceLanguage;
            set
            {
                SetProperty(ref _selectedVoiceLanguage, value, "SelectedVoiceLanguage");
                IsDirty = true;
            }
        }

        public bool EnableRemoteCloudProgramming
        {
            get => _enableRemoteCloudProgramming;
            set
            {
                SetProperty(ref _enableRemoteCloudProgramming, value, "EnableRemoteCloudProgramming");
                IsDirty = true;
            }
        }

        public bool RemoteCloudProgrammingSupported => ProFitController.Instance.CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported;

        /// <summary>
        /// Only per-property errors from the indexer are reported; there is never an object-level
        /// error.
        /// </summary>
        public string Error => string.Empty;

        public string this[string propertyName]
        {
            get
            {
                // Each error shows only when the fields before it are filled in. For example, with
                // country empty, only the country reports an error, even if audience and locale
                // are empty too.
                switch (propertyName)
                {
                    case "CountrySelectedValue":
                        return string.IsNullOrEmpty(CountrySelectedValue) ? UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_emptyValidationText) : string.Empty;

                    case "TargetAudienceSelectedValue":
                        return !string.IsNullOrEmpty(CountrySelectedValue) && string.IsNullOrEmpty(TargetAudienceSelectedValue)
                            ? UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_targetAudience)
                            : string.Empty;

                    case "LocaleSelectedValue":
                        return !string.IsNullOrEmpty(CountrySelectedValue) && !string.IsNullOrEmpty(TargetAudienceSelectedValue) && string.IsNullOrEmpty(LocaleSelectedValue)
                            ? UITranslator.GetString(ProFitStringKeys.layoutUserPreferencesConfigurationTab_locale)
                            : string.Empty;

                    default:
                        return string.Empty;
                }
            }
        }
    }
}
