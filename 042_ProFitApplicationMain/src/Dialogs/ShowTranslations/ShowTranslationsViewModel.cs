/*
 * Lists every target-audience and locale pair from the user's locale preferences for the
 * translations dialog, and switches the translation context to whichever pair is selected.
 * TargetAudienceLocale wraps one pair and supplies its display text.
 */
using System.Collections.Generic;
using System.Globalization;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.Main.Dialogs.ShowTranslations
{
    public class ShowTranslationsViewModel
    {
        private TargetAudienceLocalePreferences _targetAudienceLocalePreferences;
        private List<TargetAudienceLocale> _targetAudienceLocales;
        private TargetAudienceLocale _selectedItem;


        public ShowTranslationsViewModel()
        {
            _targetAudienceLocalePreferences = UserPreferencesManagerProxy.TargetAudienceLocalePrefs;
            LoadTargetAudienceData();
        }


        /// <summary>
        /// Flattens the audiences into one entry per locale, in the order the preferences return
        /// them; the list is created on the first pair, so it stays null when no audience has
        /// locales.
        /// </summary>
        private void LoadTargetAudienceData()
        {
            var targetAudienceList = _targetAudienceLocalePreferences.GetTargetAudienceList();
            foreach (TargetAudienceOrLocale targetAudienceOrLocale in targetAudienceList)
            {
                var localeList = _targetAudienceLocalePreferences.GetLocaleList(targetAudienceOrLocale.Name);
                foreach (TargetAudienceOrLocale locale in localeList)
                {
                    if (_targetAudienceLocales == null)
                    {
                        _targetAudienceLocales = new List<TargetAudienceLocale>();
                    }
                    _targetAudienceLocales.Add(new TargetAudienceLocale(targetAudienceOrLocale, locale));
                }
            }
        }


        public List<TargetAudienceLocale> TargetAudienceLocales => _targetAudienceLocales;


        public TargetAudienceLocale SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Reassigning the same instance does nothing; a null selection is stored but
                // leaves the current translation context as it is.
                if (ReferenceEquals(_selectedItem, value)) return;
                _selectedItem = value;
                if (_selectedItem == null) return;
                TranslationContext.SetContext(_selectedItem.TargetAudience.Name, _selectedItem.Locale.Name);
            }
        }
    }


    /// <summary>
    /// Pairs an audience with one of its locales for use as a list item; both parts are set only in
    /// the constructor.
    /// </summary>
    public class TargetAudienceLocale
    {
        private TargetAudienceOrLocale _targetAudience;
        private TargetAudienceOrLocale _locale;

        public TargetAudienceLocale(TargetAudienceOrLocale targetAudience, TargetAudienceOrLocale locale)
        {
            _targetAudience = targetAudience;
            _locale = locale;
        }


        /// <summary>
        /// Joins both descriptions with a slash, e.g. descriptions "Adult" and "German" give "Adult
        /// / German".
        /// </summary>
        public string DisplayText  => string.Format(CultureInfo.CurrentCulture, "{0} / {1}", _targetAudience.Description, _locale.Description);

        public TargetAudienceOrLocale TargetAudience => _targetAudience;

        public TargetAudienceOrLocale Locale => _locale;
    }
}
