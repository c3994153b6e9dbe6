using System.Windows.Input;
using ProFit.OfficeSystem.PatientBase.Common;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// The initial-administrator dialog of the account management start: the administrator's names,
    /// user name and password are entered in the user management view, and OK creates the database
    /// with that account and logs in through the nested login view model, whose LoginData the
    /// start reads.
    /// </summary>
    public class AdminLoginViewModel : UserManagementViewModelBase
    {
        /// <summary>
        /// The login that creates the database and signs the administrator in.
        /// </summary>
        public LoginViewModel LoginViewModel { get; }

        /// <summary>
        /// Command: Ok
        /// </summary>
        public ICommand OkCommand { get; }

        /// <summary>
        /// Command: Cancel
        /// </summary>
        public ICommand CancelCommand { get; }

        public AdminLoginViewModel(ILogin patientBaseLogin, StartupOperation pbStartupOperation)
            : base(UserManagementMode.Initial)
        {
            LoginViewModel = new LoginViewModel(patientBaseLogin, pbStartupOperation);
            User = new PatientBaseUser(string.Empty) { Role = PatientBaseRole.Admin };
            IsAdministrator = true;
            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        /// <summary>
        /// Creates the database with the administrator account and logs in with it; the dialog
        /// closes once the login workflow has run.
        /// </summary>
        private void ExecuteOk(object parameter)
        {
            if (!ValidateFields())
                return;

            LoginViewModel.Username = User.Username;
            LoginViewModel.Password = Password;
            LoginViewModel.ExecuteAdminLogin(User.Username, Password, User.FirstName, User.LastName);
            LoginViewModel.CloseDialog();
            Dialog?.Close();
        }

        /// <summary>
        /// Closes without an account; LoginData stays empty, so the start does not connect.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            LoginViewModel.CloseDialog();
            Dialog?.Close();
        }
    }
}
