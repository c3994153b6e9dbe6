using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TargetAudienceOrLocale = ProFit.Framework.Preferences.UserPreferences.TargetAudienceOrLocale; // ... Alias

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Wizard state for region, country, target audience and locale. State moves from
    /// ChooseYourRegionStep to ChooseYourCountryStep to ChooseYourTargetAudienceLocaleStep, and
    /// Back reverses it one step.
    /// </summary>
    public class TargetAudienceAndLocaleViewModel : BaseNotifyPropertyChanged
    {
        private readonly Action _okAction;
        private readonly DelegateCommand _selectRegionCommand;
        private readonly DelegateCommand _selectCountryCommand;
        private readonly DelegateCommand _backCommand;
        private readonly DelegateCommand _okCommand;
        private readonly DelegateCommand _navigateToChooseYourRegionCommand;
        private readonly DelegateCommand _navigateToChooseYourCountryCommand;

        private string _state;
        private bool _hasLastStepOnly;

        private string _selectedRegion;
        private string _hoveredRegion;
        private List<string> _countries;
        private string _selectedCountry;
        private ObservableCollection<TargetAudienceOrLocale> _targetAudiences;
        private TargetAudienceOrLocale _selectedTargetAudience;
        private ObservableCollection<TargetAudienceOrLocale> _locales;
        private TargetAudienceOrLocale _selectedLocale;

        public TargetAudienceAndLocaleViewModel(Action okAction)
        {
            _okAction = okAction;
            _selectRegionCommand = new DelegateCommand(ExecuteSelectRegion);
            _selectCountryCommand = new DelegateCommand(ExecuteSelectCountry);
            _backCommand = new DelegateCommand(ExecuteBack, CanExecuteBack);
            _okCommand = new DelegateCommand(ExecuteOk, CanExecuteOk);
            _navigateToChooseYourRegionCommand = new DelegateCommand(ExecuteNavigateToChooseYourRegion);
            _navigateToChooseYourCountryCommand = new DelegateCommand(ExecuteNavigateToChooseYourCountry);

            // Runs before any country is chosen, so the unfiltered target audience list fills the
            // combo box first.
            RefreshTargetAudiences();

            State = "ChooseYourRegionStep";

            Regions = UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetRegionList();

            // With one region and one country, both steps are skipped and the wizard opens on the
            // last step with HasLastStepOnly set.
            if (Regions.Count == 1)
            {
                SelectedRegion = Regions[0];

                // Countries is filled by the SelectedRegion setter just above, so it must be
                // assigned first.
                if (Countries.Count == 1)
                {
                    SelectedCountry = Countries[0];
                    State = "ChooseYourTargetAudienceLocaleStep";
                    HasLastStepOnly = true;
                }
                else
                {
                    State = "ChooseYourCountryStep";
                }
            }
        }

        /// <summary>Command for selecting a region.</summary>
        public ICommand SelectRegionCommand => _selectRegionCommand;

        /// <summary>Command for selecting a country.</summary>
        public ICommand SelectCountryCommand => _selectCountryCommand;

        /// <summary>Command for going back in steps.</summary>
        public ICommand BackCommand => _backCommand;

        /// <summary>Command for executing the OK action.</summary>
        public ICommand OkCommand => _okCommand;

        /// <summary>Command for going back to the initial step.</summary>
        public ICommand NavigateToChooseYourRegionCommand => _navigateToChooseYourRegionCommand;

        /// <summary>Command for going back to the second step.</summary>
        public ICommand NavigateToChooseYourCountryCommand => _navigateToChooseYourCountryCommand;

        /// <summary>The current state.</summary>
        public string State
        {
            get => _state;
            set
            {
                if (SetProperty(ref _state, value))
                {
                    // Back is disabled only on the region step, so its state must be re-queried on
                    // every step change.
                    _backCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Is to represent scenario where we have only one country there for user does not need country selection step.
        /// </summary>
        public bool HasLastStepOnly
        {
            get => _hasLastStepOnly;
            set => SetProperty(ref _hasLastStepOnly, value);
        }

        /// <summary>List of regions to select from.</summary>
        public List<string> Regions { get; private set; }

        /// <summary>The selected region.</summary>
        public string SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                if (SetProperty(ref _selectedRegion, value))
                {
                    // Runs only when the region actually changes; setting the same region again
                    // keeps the old country list.
                    Countries = UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetCountryList(_selectedRegion);
                }
            }
        }

        /// <summary>The region where the mouse is hovering.</summary>
        public string HoveredRegion
        {
            get => _hoveredRegion;
            set => SetProperty(ref _hoveredRegion, value);
        }

        /// <summary>List of countries to select from.</summary>
        public List<string> Countries
        {
            get => _countries;
            private set => SetProperty(ref _countries, value);
        }

        /// <summary>The selected country.</summary>
        public string SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                if (SetProperty(ref _selectedCountry, value))
                {
                    // Selecting a country rebuilds the audience and locale lists, which drops the
                    // old locale list and clears the previous SelectedTargetAudience and
                    // SelectedLocale.
                    RefreshTargetAudiences();
                }
            }
        }

        /// <summary>The target audiences to selecet from.</summary>
        public ObservableCollection<TargetAudienceOrLocale> TargetAudiences
        {
            get => _targetAudiences;
            private set => SetProperty(ref _targetAudiences, value);
        }

        /// <summary>The selected target audience.</summary>
        public TargetAudienceOrLocale SelectedTargetAudience
        {
            get => _selectedTargetAudience;
            set
            {
                if (SetProperty(ref _selectedTargetAudience, value))
                {
                    // Locales depend on the audience name, so any audience change, including to
                    // null, rebuilds them.
                    RefreshLocales(_selectedTargetAudience);
                    // OK needs both an audience and a locale, so it is re-queried here and in the
                    // locale setter.
                    _okCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>The locales to select from.</summary>
        public ObservableCollection<TargetAudienceOrLocale> Locales
        {
            get => _locales;
            private set => SetProperty(ref _locales, value);
        }

        /// <summary>The selecetd locale.</summary>
        public TargetAudienceOrLocale SelectedLocale
        {
            get => _selectedLocale;
            set
            {
                if (SetProperty(ref _selectedLocale, value))
                {
                    _okCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>Refreshes the target audiences for the selected country.</summary>
        private void RefreshTargetAudiences()
        {
            // An empty or null country falls back to the list for all countries.
            var targetAudiences = string.IsNullOrEmpty(SelectedCountry) ? UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetTargetAudienceList()
                                                                        : UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetTargetAudienceList(SelectedCountry);
            // New collections are assigned instead of cleared, so bindings get a change
            // notification for the property itself.
            TargetAudiences = new ObservableCollection<TargetAudienceOrLocale>();
            Locales = new ObservableCollection<TargetAudienceOrLocale>();
            SelectedLocale = null;
            SelectedTargetAudience = null;

            foreach (var targetAudience in targetAudiences)
            {
                TargetAudiences.Add(targetAudience);
            }

            // A single audience is auto-selected, which through its setter also loads and possibly
            // auto-selects the locale.
            if (TargetAudiences.Count == 1)
            {
                SelectedTargetAudience = TargetAudiences[0]; // ...This should trigger an autmatic locale refresh
            }
        }

        /// <summary>Refreshes the locales for the selected country.</summary>
        private void RefreshLocales(TargetAudienceOrLocale targetAudience)
        {
            // The Locales instance is cleared in place, so it must already exist;
            // RefreshTargetAudiences ensures that.
            Locales.Clear();
            if (targetAudience is null)
            {
                return;
            }

            var locales = UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetLocaleList(targetAudience.Name);

            foreach (var locale in locales)
            {
                Locales.Add(locale);
            }

            // A single locale is auto-selected so OK can be enabled without user input.
            if (Locales.Count == 1)
            {
                SelectedLocale = Locales[0];
            }
        }

        /// <summary>
        /// Executes the select region command.
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteSelectRegion(object o)
        {
            SelectedRegion = (string)o;
            State = "ChooseYourCountryStep";
        }

        /// <summary>
        /// Executes the select country command.
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteSelectCountry(object o)
        {
            SelectedCountry = (string)o;
            State = "ChooseYourTargetAudienceLocaleStep";
        }

        /// <summary>
        /// Back command can execute.
        /// </summary>
        private bool CanExecuteBack(object o)
        {
            // Back is available on every step except the first.
            return State != "ChooseYourRegionStep";
        }

        /// <summary>
        /// Executes the back command.
        /// </summary>
        private void ExecuteBack(object o)
        {
            if (State == "ChooseYourCountryStep")
            {
                ExecuteNavigateToChooseYourRegion(o);
            }
            else if (State == "ChooseYourTargetAudienceLocaleStep")
            {
                ExecuteNavigateToChooseYourCountry(o);
            }
        }

        /// <summary>
        /// Returns whether the OK command can be executed.
        /// </summary>
        private bool CanExecuteOk(object o)
        {
            return !(SelectedTargetAudience is null) && !(SelectedLocale is null);
        }

        /// <summary>
        /// Executes OK command.
        /// </summary>
        private void ExecuteOk(object o)
        {
            _okAction();
        }

        /// <summary>
        /// Executes the navigate to choose your region command.
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteNavigateToChooseYourRegion(object o)
        {
            // The country is cleared before the region so the audience list is rebuilt from the
            // full list; clearing the region then empties Countries through GetCountryList(null).
            SelectedCountry = null; // ...deselecting the country
            SelectedRegion = null;
            State = "ChooseYourRegionStep";
        }

        /// <summary>
        /// Executes the navigate to choose your country command.
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteNavigateToChooseYourCountry(object o)
        {
            // Going back one step clears only the country; the region and its country list stay.
            SelectedCountry = null; // ...deselecting the country
            State = "ChooseYourCountryStep";
        }
    }
}
