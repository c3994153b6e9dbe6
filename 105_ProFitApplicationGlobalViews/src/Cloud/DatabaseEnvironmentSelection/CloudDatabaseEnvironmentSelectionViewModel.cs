/*
 * Lets the user choose a cloud database environment from those an ICloudDatabaseEnvironmentManager
 * offers, and writes the choice back to that manager when OK runs. The constructor builds the
 * option items, adds a placeholder for None when needed and preselects the manager's current
 * environment. OK is enabled only for a real environment, and OkCommandExecuted is raised after
 * the manager has been updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.RemoteProgramming.Interfaces;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.RemoteProgramming.Utils;

namespace ProFit.Application.GlobalViews.Cloud.DatabaseEnvironmentSelection
{
    public class CloudDatabaseEnvironmentSelectionViewModel : PropertyChangedViewModel
    {
        private readonly ICloudDatabaseEnvironmentManager _cloudDatabaseEnvironmentManager;
        private CloudDatabaseEnvironmentSelectionOption _selectedCloudDatabaseEnvironment;
        private DelegateCommand _okCommand;

        public EventHandler OkCommandExecuted;

        public IList<CloudDatabaseEnvironmentSelectionOption> AvailableCloudDatabaseEnvironments { get; }

        public CloudDatabaseEnvironmentSelectionOption SelectedCloudDatabaseEnvironment
        {
            get => _selectedCloudDatabaseEnvironment;
            set
            {
                SetProperty(ref _selectedCloudDatabaseEnvironment, value);
                // The command is created lazily, so it is still null during construction and the
                // null check skips the refresh.
                _okCommand?.FireCanExecuteChanged();
            }
        }

        public CloudDatabaseEnvironmentSelectionViewModel(ICloudDatabaseEnvironmentManager cloudDatabaseEnvironmentManager)
        {
            _cloudDatabaseEnvironmentManager = cloudDatabaseEnvironmentManager;

            AvailableCloudDatabaseEnvironments = new List<CloudDatabaseEnvironmentSelectionOption>(
                cloudDatabaseEnvironmentManager.AvailableCloudDatabaseEnvironments.Select(
                    x => new CloudDatabaseEnvironmentSelectionOption(x, x.GetDisplayText())
                )
            );

            // When nothing is selected yet and None is not itself offered, a placeholder for None
            // is put first so the list has an entry matching the current state. For example, with
            // two environments offered and None selected, the list holds three items and the
            // placeholder is preselected.
            if (cloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironment == RemoteProgramming.Data.Enums.DatabaseEnvironment.None
                && !cloudDatabaseEnvironmentManager.AvailableCloudDatabaseEnvironments.Contains(RemoteProgramming.Data.Enums.DatabaseEnvironment.None))
            {
                AvailableCloudDatabaseEnvironments.Insert(0, new CloudDatabaseEnvironmentSelectionOption(RemoteProgramming.Data.Enums.DatabaseEnvironment.None, @"<Select A Cloud Environment>"));
            }

            // If the manager's environment is not in the list, this is null and OK stays disabled.
            SelectedCloudDatabaseEnvironment = AvailableCloudDatabaseEnvironments.FirstOrDefault(x => x.CloudDatabaseEnvironmentType == cloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironment);
        }

        public System.Windows.Input.ICommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand));

        private void ExecuteOkCommand(object parameter)
        {
            if (SelectedCloudDatabaseEnvironment == null)
            {
                return;
            }

            _cloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironment = SelectedCloudDatabaseEnvironment.CloudDatabaseEnvironmentType;
            OkCommandExecuted?.Invoke(this, new EventArgs());
        }

        private bool CanExecuteOkCommand(object parameter)
        {
            return SelectedCloudDatabaseEnvironment != null
                && SelectedCloudDatabaseEnvironment.CloudDatabaseEnvironmentType != RemoteProgramming.Data.Enums.DatabaseEnvironment.None;
        }
    }
}
