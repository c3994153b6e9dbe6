/*
 * Backs a change-password dialog, using the base view model's validation, result handling and
 * dialog. OK checks the user name, then the new password, then the confirmation, and sends the
 * update only after all three pass. Cancel closes the dialog without any checks.
 */
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;
using static ProFitStringEnums.ProFitPatientBaseStringKeys;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Changes a user's password by user name, given the current password.
    /// </summary>
    public class ChangePasswordOverlayViewModel : PatientBaseViewModelBase
    {
        private string _username;

        public ChangePasswordOverlayViewModel()
        {
            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public string Username
        {
            get { return _username; }
            // Only Username raises a change notification; the password and read-only properties
            // are plain properties.
            set { SetProperty(ref _username, value, nameof(Username)); }
        }

        public bool IsUsernameReadOnly { get; set; }

        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }

        public string ConfirmPassword { get; set; }

        private void ExecuteOk(object parameter)
        {
            // The checks run in order and stop at the first failure. Because of &&, the update is
            // sent only when the confirmation matches. The dialog closes only when
            // HandleUserManagerResult returns true, so any failure leaves it open.
            if (!IsValidUserName(Username))
            {
                ShowInvalidUserNameDialog();
            }
            else if (!IsValidPassword(NewPassword))
            {
                ShowInvalidPasswordDialog(NewUserValidationFailedPassword);
            }
            else if (ConfirmPasswordsMatch(NewPassword, ConfirmPassword)
                     && HandleUserManagerResult(new PatientBaseUserManager().UpdateUserPasswordByUsername(Username, CurrentPassword, NewPassword), Username))
            {
                Dialog.Close();
            }
        }

        private void ExecuteCancel(object parameter)
        {
            Dialog.Close();
        }
    }
}
