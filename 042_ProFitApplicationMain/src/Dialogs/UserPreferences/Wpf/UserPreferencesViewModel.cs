using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// The view model of the user preferences dialog: its tabs, the tab shown first, and OK,
    /// Apply, Cancel and Restore Defaults. A tab tells it through OnDirtyChanged when its
    /// IsDirty changes.
    /// </summary>
    public class UserPreferencesViewModel : PropertyChangedViewModel
    {
        private readonly WPFDialog _dialog;
        private TabViewModelBase _selectedTab;

        public UserPreferencesViewModel(WPFDialog dialog, UserPreferenceTab preferenceTab)
        {
            _dialog = dialog;
            Tabs = new ObservableCollection<TabViewModelBase>
            {
                new GeneralTabViewModel(this),
                new TargetTabViewModel(this),
                new AutoRealEarTabViewModel(this),
                new InformationTabViewModel(this),
                new AudioFilesTabViewModel(this),
                new ReportsTabViewModel(this),
                new ConnectTabViewModel(this),
                new ConfigurationTabViewModel(this),
                new DeviceGuideTabViewModel(this),
            };
            SelectedTab = Tabs.FirstOrDefault(tab => tab.UserPreferenceType == preferenceTab) ?? Tabs[0];

            OkCommand = new DelegateCommand(_ =>
            {
                if (ApplyChanges())
                {
                    _dialog.Close();
                }
            });
            ApplyCommand = new DelegateCommand(_ => ApplyChanges(), _ => IsDirty);
            CancelCommand = new DelegateCommand(_ => _dialog.Close());
            RestoreDefaultsCommand = new DelegateCommand(_ => RestoreDefaults());

            _dialog.Closed += Dialog_Closed;
        }

        public ObservableCollection<TabViewModelBase> Tabs { get; }

        public TabViewModelBase SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                if (_selectedTab != null)
                {
                    _selectedTab.IsSelected = false;
                }

                if (SetProperty(ref _selectedTab, value) && value != null)
                {
                    value.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// True while any tab holds changes not yet applied.
        /// </summary>
        public bool IsDirty => Tabs.Any(tab => tab.IsDirty);

        public ICommand OkCommand { get; }

        public ICommand ApplyCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand RestoreDefaultsCommand { get; }

        public void OnDirtyChanged()
        {
            OnPropertyChanged(nameof(IsDirty));
            (ApplyCommand as DelegateCommand)?.FireCanExecuteChanged();
        }

        /// <summary>
        /// Applies the dirty tabs in order, each then clean; the first tab that refuses is selected and
        /// stops the rest.
        /// </summary>
        private bool ApplyChanges()
        {
            foreach (var tab in Tabs.Where(tab => tab.IsDirty).ToList())
            {
                if (!tab.ApplyChanges())
                {
                    SelectedTab = tab;
                    return false;
                }

                tab.IsDirty = false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the stored preferences with the shipped defaults, then every tab reloads them.
        /// </summary>
        private void RestoreDefaults()
        {
            UserPreferencesManagerProxy.Manager.RestoreToDefaults();
            foreach (var tab in Tabs)
            {
                tab.RestoreToDefaults();
            }
        }

        private void Dialog_Closed(object sender, EventArgs e)
        {
            _dialog.Closed -= Dialog_Closed;
            foreach (var tab in Tabs)
            {
                tab.OnClosed();
            }
        }
    }
}
