using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Linq;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Add or edit dialog for one staff account. It refuses any save that would leave no active
    /// administrator.
    /// </summary>
    public class UserManagementViewModel : UserManagementViewModelBase
    {
        private readonly Guid _sessionToken;
        private readonly PatientBaseUserManager _pbUserManager;

        /// <summary>
        /// Gets the user management result.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Command: Ok
        /// </summary>
        public ICommand OkCommand { get; }

        /// <summary>
        /// Command: Cancel
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mode"> The mode determines the manner in which the user management controls behavior. One of <seealso cref="UserManagementMode"/>.</param>
        /// <param name="userGuid">The Guid of the user to retrieve, if intializing the view in Edit mode.</param>
        public UserManagementViewModel(UserManagementMode mode, Guid userGuid = default)
            : base(mode)
        {
            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            _sessionToken = PatientBaseRoot.Instance.SessionToken;
            _pbUserManager = new PatientBaseUserManager();

            if (mode == UserManagementMode.Edit)
            {
                //Get all users and find the user with the matching id.
                User = _pbUserManager.GetUserList(_sessionToken).FirstOrDefault(u => u.Id == userGuid);

                //Lock password field in edit mode by default
                IsPasswordLocked = true;
                // In edit mode the password is kept unless the user explicitly unlocks it.
                // ExecuteEdit resets it only when the field was unlocked.
                ResetPasswordCommand = new DelegateCommand(ExecuteResetPassword, CanExecuteResetPassword);
                return;
            }

            if (mode == UserManagementMode.Add)
            {
                //Create a new user with role=Technician.
                User = new PatientBaseUser(string.Empty) { Role = PatientBaseRole.Technician };
            }
        }

        /// <summary>
        /// Executes the OK command.
        /// </summary>
        /// <param name="parameter">N/A</param>
        private void ExecuteOk(object parameter)
        {
            if (!ValidateFields())
                return;

            // Result is set before the save is attempted, so a failed save with the dialog still
            // open still reports true.
            Result = true;

            switch (Mode)
            {
                case UserManagementMode.Add:
                    ExecuteAdd();
                    break;
                case UserManagementMode.Edit:
                    ExecuteEdit();
                    break;
            }
        }

        /// <summary>
        /// Executes the Cancel command.
        /// </summary>
        /// <param name="parameter">N/A</param>
        private void ExecuteCancel(object parameter)
        {
            Result = false;
            Dialog.Close();
        }

        /// <summary>
        /// Handles adding a new user
        /// </summary>
        private void ExecuteAdd()
        {
            var result = _pbUserManager.AddUser(_sessionToken, User.Username, Password, User.FirstName, User.LastName, User.Role, out _);
            if (HandleUserManagerResult(result, User.Username))
                Dialog.Close();
        }

        /// <summary>
        /// Handles editing an existing user.
        /// </summary>
        private void ExecuteEdit()
        {
            var result = _pbUserManager.UpdateUser(_sessionToken, User.Id, User.Username, User.FirstName, User.LastName, User.Role, User.Active, out _);

            if (HandleUserManagerResult(result, User.Username))
            {
                // The profile update runs first. The password reset runs only if that succeeds,
                // and the dialog stays open if either step fails.
                if (!IsPasswordLocked && !string.IsNullOrEmpty(Password))
                {
                    result = _pbUserManager.ResetUserPassword(_sessionToken, User.Id, Password);
                    if (!HandleUserManagerResult(result, User.Username))
                    {
                        return;
                    }
                }
                Dialog.Close();
            }
        }

        /// <summary>
        /// Handles the Reset Password button click event, which unlocks the password field if it has previously been locked.
        /// </summary>
        /// <param name="parameter">N/A</param>
        private void ExecuteResetPassword(object parameter)
        {
            if (IsPasswordLocked)
            {
                IsPasswordLocked = false;

                //Just in case the ICommand.CanExecute method has already been called since it was previously disabled, refire the event.
                (ResetPasswordCommand as DelegateCommand)?.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// Checks if the ResetPasswordCommand can execute.
        /// </summary>
        /// <param name="parameter">N/A</param>
        /// <returns>True if the IsPasswordLocked property is true; otherwise, false.</returns>
        private bool CanExecuteResetPassword(object parameter)
        {
            return IsPasswordLocked;
        }

        /// <summary>
        /// Validates the required input fields.
        /// </summary>
        /// <returns>True if all required field inputs are valid; otherwise, false.</returns>
        protected override bool ValidateFields()
        {
            // A non-short-circuit & evaluates the administrator check even after field validation
            // fails. It adds no message of its own.
            return base.ValidateFields() & IsAdminStateValid;
        }
        
        /// <summary>
        /// Checks that the current user or another user is an active administrator.
        /// </summary>
        private bool IsAdminStateValid
        {
            get
            {
                // Valid when the edited user stays an active admin, or when another active admin
                // exists. For example, demoting the only admin to Technician is rejected.
                return (User != null && User.Role == PatientBaseRole.Admin && User.Active)
                    || _pbUserManager.GetUserList(_sessionToken).Any(u => u.Id != User.Id && u.Active && u.Role == PatientBaseRole.Admin);
            }
        }

    }
}
