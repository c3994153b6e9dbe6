using System;
using System.Globalization;
using System.Windows.Input;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Shared field state and validation for the add, edit and initial-administrator user dialogs.
    /// </summary>
    public class UserManagementViewModelBase : PatientBaseViewModelBase
    {
        private bool _isAdministrator;
        private bool _isPasswordLocked;
        private bool _showInfoPopup;
        private DelegateCommand _showInfoPopupCommand;
        private string _password = string.Empty;
        private string _confirmPassword = string.Empty;
        private bool _passwordChanged;

        public UserManagementViewModelBase(UserManagementMode mode)
        {
            Mode = mode;
            Password = string.Empty;
            ConfirmPassword = string.Empty;
        }

        /// <summary>
        /// Gets the Mode.
        /// </summary>
        public UserManagementMode Mode { get; }

        /// <summary>
        /// Command: ResetPassword.
        /// </summary>
        public ICommand ResetPasswordCommand { get; protected set; }

        /// <summary>
        /// Information describing a user.
        /// </summary>
        public IPatientBaseUser User { get; protected set; }

        /// <summary>
        /// Checks to see if the user being edited is authenticated to deactivate.
        /// </summary>
        public bool UserCanBeDeactivated
        {
            get
            {
                var userId = User.Id;
                var authId = PatientBaseRoot.Instance.CurrentPatientBaseUser?.Id;
                // With nobody signed in, for example while creating the first administrator, any
                // user may be deactivated. Otherwise users cannot deactivate themselves.
                if (authId == null)
                    return true;
                return userId != authId;
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                if (SetProperty(ref _password, value))
                {
                    // In edit mode, password checks in ValidateFields run only after either password
                    // field has been edited. Setting both to empty in the constructor does not count,
                    // because the value is unchanged.
                    _passwordChanged = true;
                    OnPropertyChanged(nameof(IsPasswordValid));
                    OnPropertyChanged(nameof(IsConfirmPasswordValid));
                }
            }
        }

        /// <summary>
        /// Gets or sets the confirm password.
        /// </summary>
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (SetProperty(ref _confirmPassword, value))
                {
                    _passwordChanged = true;
                    OnPropertyChanged(nameof(IsConfirmPasswordValid));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this user is an administrator.
        /// </summary>
        public bool IsAdministrator
        {
            get { return _isAdministrator; }
            set { SetProperty(ref _isAdministrator, value); }
        }

        /// <summary>
        /// Validates the required input fields.
        /// </summary>
        /// <returns>True if all required field inputs are valid; otherwise, false.</returns>
        protected virtual bool ValidateFields()
        {
            if (!IsFirstNameValid)
            {
                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.UserValidationFailedFirstName), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Validation),
                                               MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning, "", Dialog);
                return false;
            }

            if (!IsLastNameValid)
            {
                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.UserValidationFailedLastName), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Validation),
                                               MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning, "", Dialog);
                return false;
            }

            if (!IsValidUserName(User.Username))
            {
                ShowInvalidUserNameDialog();
                return false;
            }

            if (_passwordChanged || Mode != UserManagementMode.Edit)
            {
                if (!IsValidPassword(Password))
                {
                    ShowInvalidPasswordDialog(ProFitPatientBaseStringKeys.NewUserValidationFailedPassword);
                    return false;
                }

                if (!IsValidPassword(ConfirmPassword))
                {
                    ShowInvalidPasswordDialog(ProFitPatientBaseStringKeys.NewUserValidationFailedConfirmPassword);
                    return false;
                }

                // The final result comes from ConfirmPasswordsMatch, which decides whether a
                // mismatch is allowed.
                return ConfirmPasswordsMatch(Password, ConfirmPassword);
            }

            return true;
        }

        /// <summary>
        /// Gets whether or not FirstName is valid.
        /// </summary>
        public bool IsFirstNameValid => (User != null) && (!string.IsNullOrEmpty(User.FirstName));

        /// <summary>
        /// Gets whether or not LastName is valid.
        /// </summary>
        public bool IsLastNameValid => (User != null) && (!string.IsNullOrEmpty(User.LastName));

        /// <summary>
        /// Gets whether or not the password is valid.
        /// </summary>
        public bool IsPasswordValid
        {
            get
            {
                var passwordMinLength = 6;

                // The minimum is 6 characters, so "abc12" fails and "abc123" passes. Edit mode
                // always reports valid, because the password may stay unchanged.
                return (!string.IsNullOrEmpty(Password) && Password.Length >= passwordMinLength) || Mode == UserManagementMode.Edit;
            }
        }

        /// <summary>
        /// Gets whether or not the username is valid.
        /// </summary>
        public bool IsUsernameValid => (User != null) && (!string.IsNullOrEmpty(User.Username));

        /// <summary>
        /// Gets whether or not the confirm password is valid.
        /// </summary>
        public bool IsConfirmPasswordValid
        {
            get
            {
                var passwordMinLength = 6;

                // The confirmation must equal Password exactly, so "Secret1" does not match
                // "SECRET1" for this indicator.
                return (!string.IsNullOrEmpty(Password) && Password.Length >= passwordMinLength && ConfirmPassword.Equals(Password, StringComparison.Ordinal)) || Mode == UserManagementMode.Edit;
            }
        }

        public string PasswordPolicyText
        {
            get
            {
                // The policy text is filled with the same 6-character minimum used by the validity
                // checks, so change all of them together.
                return string.Format(CultureInfo.CurrentCulture, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PasswordPolicyText), 6);
            }
        }



        public string Title
        {
            get
            {
                switch (Mode)
                {
                    case UserManagementMode.Add:
                        return PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.AddUserTitle); //"Add User";
                    case UserManagementMode.Edit:
                        return PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.EditUserTitle); //"Edit User";
                    case UserManagementMode.Initial:
                        return PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CreateAdministratorUserTitle); //"Create Administrator User";
                    default:
                        return string.Empty;
                       
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not the password is locked.
        /// </summary>
        public bool IsPasswordLocked
        {
            get { return _isPasswordLocked; }
            set { SetProperty(ref _isPasswordLocked, value); }
        }

        public bool ShowInfoPopup
        {
            get { return _showInfoPopup; }
            set { SetProperty(ref _showInfoPopup, value); }
        }

        public DelegateCommand ShowInfoPopupCommand
        {
            get { return _showInfoPopupCommand ?? (_showInfoPopupCommand = new DelegateCommand(_ => { ShowInfoPopup = true; })); }
        }
    }

}
