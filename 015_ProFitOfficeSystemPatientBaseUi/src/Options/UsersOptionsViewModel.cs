/*
 * Backs the user list on the options page, which only administrators can see. Users queries
 * PatientBaseUserManager with the session token each time it is read, and ShowInactiveUsers
 * decides whether inactive accounts are included. Add and edit open a modal
 * UserManagementViewModel dialog. When that dialog reports success, the list is refreshed and, if
 * the database is cloud-connected, a sync is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Ui.Overlays;
using ProFit.OfficeSystem.PatientBase.Ui.UserManagement;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public class UsersOptionsViewModel : OptionsViewModelBase
    {
        bool _showInactiveUsers;
        public ICommand AddUserCommand { get; private set; }
        public ICommand EditUserCommand { get; private set; }
        private PatientBaseUserManager _pbUserManager;
        /// <summary>
        /// Captured once at construction, so a later session change is not picked up by this
        /// instance.
        /// </summary>
        Guid _sessionToken;

        public UsersOptionsViewModel()
        {
            _sessionToken = PatientBaseRoot.Instance.SessionToken;
            _pbUserManager = new PatientBaseUserManager();
            AddUserCommand = new DelegateCommand(ExecuteAddUser);
            EditUserCommand = new DelegateCommand(ExecuteEditUser);
            
        }

        /// <summary>
        /// Runs a fresh query on every read, so raising a change for Users is how the view reloads
        /// it. A null or empty result gives a new empty list. Otherwise active users are kept, plus
        /// inactive ones when ShowInactiveUsers is true.
        /// </summary>
        public List<IPatientBaseUser> Users
        {
            get
            {
                var users = _pbUserManager.GetUserList(_sessionToken);
                if (users != null && users.Count > 0)
                {                   
                    return users.Where(u => u.Active || _showInactiveUsers).ToList();
                }
                return new List<IPatientBaseUser>();
            }          
        }

        public bool ShowInactiveUsers
        {
            get
            {
                return _showInactiveUsers;
            }
            set
            {
                SetProperty(ref _showInactiveUsers, value, nameof(ShowInactiveUsers));
                // The list depends on this flag, so a change for Users is raised as well to force
                // a new query.
                RaisePropertyChanged(nameof(Users));
            }
        }
       
        private void UpdateUsers()
        {
            RaisePropertyChanged(nameof(Users));
            if (SyncStatusViewModel.Instance.IsConnectedToCloud)
            {
                SyncStatusViewModel.Instance.SyncNowCommand.Execute(null);
            }
        }

        private void ExecuteAddUser(object parameter)
        {
            UserManagementViewModel userManagementViewModel = (new UserManagementViewModel(UserManagementMode.Add, Guid.Empty));
            userManagementViewModel.ShowModalDialog(new UserManagementView(), userManagementViewModel, (PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.UserManagement_AddUserTitle)));
            // Result is read after the modal dialog returns. Only a successful result refreshes
            // the list and may start a sync, and the dialog window is closed either way.
            if (userManagementViewModel.Result)
            {
                UpdateUsers();
            }

            ((Window)userManagementViewModel.Dialog).Close();
        }

        private void ExecuteEditUser(object parameter)
        {
            // The command parameter must be a boxed Guid; a null or any other type makes the cast
            // throw.
            Guid userGuid = (Guid)parameter;
            UserManagementViewModel userManagementViewModel = (new UserManagementViewModel(UserManagementMode.Edit, userGuid));
            userManagementViewModel.ShowModalDialog(new UserManagementView(), userManagementViewModel, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.UserManagement_EditUserTitle));
            if (userManagementViewModel.Result)
            {
                UpdateUsers();
            }
          
            ((Window)userManagementViewModel.Dialog).Close();
        }

        public override string DisplayName
        {
            get
            {
                return PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_UsersOptionsTitle);
            }
        }

        public override MaintenanceMode Mode
        {
            get
            {
                return MaintenanceMode.Users;
            }
        }

        /// <summary>
        /// Only the Admin role sees this page, and the role is read again on every check.
        /// </summary>
        public override bool IsSupported
        {
            get
            {
                return PatientBaseRoot.Instance.CurrentUserRole == PatientBaseRole.Admin;
            }
        }
       
    }

    
}
