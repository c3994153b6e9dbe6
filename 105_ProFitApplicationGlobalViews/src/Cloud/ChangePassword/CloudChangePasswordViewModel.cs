/*
 * Drives the cloud password change dialog. The view reports whether any password box is empty and
 * whether the new and confirm passwords match; together with a valid Email, these decide through
 * CanExecuteOk whether OkCommand can run. Running OK reads the passwords from the command
 * parameter, calls the authentication service, and turns the result into either
 * IsPasswordChangedSuccessfully or a localized ServerErrorMessage. ErrorMessage is worked out by
 * DefineErrorMessage, which checks email validity, then the match flag, then the server message,
 * then InitialErrorMessage. The setters that change these inputs run it again. Cancel only raises
 * CancelCommandExecuted for whatever hosts the dialog.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.GlobalViews.Utils;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.GlobalViews.Cloud.ChangePassword
{
    public class CloudChangePasswordViewModel : PropertyChangedViewModel
    {
        private readonly ICloudAuthenticationService _cloudAuthenticationService;

        private string _email;
        private bool _isPasswordChangedSuccessfully;
        private bool _isPasswordChanging;

        /// <summary>
        /// Both start as true: no mismatch message shows before any typing, and OK stays disabled
        /// until the view reports that every box is filled.
        /// </summary>
        private bool _newAndConfirmPasswordsAreSame = true;
        private bool _anyPasswordEmpty = true;
        private string _errorMessage;
        private string _serverErrorMessage;
        private string _initialErrorMessage;

        /// <summary>
        /// Kept as the concrete type so the setters can call FireCanExecuteChanged; outside code
        /// only sees it as an ICommand.
        /// </summary>
        private readonly AsyncDelegateCommand _okCommand;

        #region Constructor

        public CloudChangePasswordViewModel(ICloudAuthenticationService cloudAuthenticationService)
        {
            this._cloudAuthenticationService = cloudAuthenticationService.ThrowIfNull(nameof(cloudAuthenticationService));

            this.CancelCommand = new DelegateCommand(this.ExecuteCancel);
            this._okCommand = new AsyncDelegateCommand(this.ExecuteOk, this.CanExecuteOk);
        }

        #endregion

        #region Properties

        public string Email
        {
            get
            {
                return this._email;
            }
            set
            {
                // A changed email refreshes the OK state and clears any stale server error. That
                // assignment itself runs DefineErrorMessage when it changes the value, and the
                // call below runs it again even when the email is unchanged.
                if (this.SetProperty(ref this._email,
                                     value))
                {
                    this._okCommand.FireCanExecuteChanged();
                    this.ServerErrorMessage = string.Empty;
                }

                DefineErrorMessage();
            }
        }

        public bool NewAndConfirmPasswordsAreSame
        {
            get
            {
                return this._newAndConfirmPasswordsAreSame;
            }

            set
            {
                // Same pattern as Email: a change clears the server error, and the message is
                // worked out again either way.
                if (this.SetProperty(ref this._newAndConfirmPasswordsAreSame,
                                     value))
                {
                    this._okCommand.FireCanExecuteChanged();
                    this.ServerErrorMessage = string.Empty;
                }

                DefineErrorMessage();
            }
        }

        public bool IsAnyPasswordEmpty
        {
            get
            {
                return this._anyPasswordEmpty;
            }

            set
            {
                // Unlike the other inputs, this flag only affects whether OK is enabled; it
                // neither clears the server error nor changes the message.
                if (this.SetProperty(ref this._anyPasswordEmpty,
                                     value))
                {
                    this._okCommand.FireCanExecuteChanged();
                }
            }
        }

        public string ServerErrorMessage
        {
            get
            {
                return this._serverErrorMessage;
            }
            set
            {
                // Only a real change runs DefineErrorMessage; assigning the same text again has no
                // effect.
                if (this.SetProperty(ref this._serverErrorMessage, value))
                {
                    DefineErrorMessage();
                }
            }
        }

        public string InitialErrorMessage
        {
            get
            {
                return this._initialErrorMessage;
            }
            set
            {
                // DefineErrorMessage sets this to empty in its error branches, which comes back
                // here once. After that the value is unchanged and the cycle stops, so an initial
                // message is discarded once any other error has been shown.
                if (this.SetProperty(ref this._initialErrorMessage, value))
                {
                    DefineErrorMessage();
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            private set
            {
                this.SetProperty(ref this._errorMessage,
                                 value);
            }
        }

        public bool IsPasswordChanging
        {
            get
            {
                return this._isPasswordChanging;
            }
            set
            {
                this.SetProperty(ref this._isPasswordChanging,
                                 value);
            }
        }

        public bool IsPasswordChangedSuccessfully
        {
            get
            {
                return this._isPasswordChangedSuccessfully;
            }
            set
            {
                this.SetProperty(ref this._isPasswordChangedSuccessfully,
                                 value);
            }
        }

        #endregion

        #region ICommand

        public ICommand OkCommand
        {
            get
            {
                return this._okCommand;
            }
        }

        public ICommand CancelCommand { get; }

        #endregion

        #region Commands

        /// <summary>
        /// The flag and wait cursor are reset in the finally block even if the parameter check or
        /// the service call throws; exceptions are not caught here and pass on to the command.
        /// </summary>
        private async Task ExecuteOk(object parameter)
        {
            try
            {
                this.IsPasswordChanging = true;
                ApplicationCursorManager.SetCursor(CursorType.Wait);

                var (currentPassword, newPassword, confirmPassword) =
                    GetDataFromCommandParameters(parameter);

                // The try count is used only for the IncorrectPasswordWithCount result.
                var (cloudChangePasswordResult, numberOfTries) =
                    await this._cloudAuthenticationService
                        .ChangePasswordAsync(this.Email,
                                             currentPassword,
                                             newPassword);

                switch (cloudChangePasswordResult)
                {
                    case CloudChangePasswordResult.PasswordChangeAttemptSuccessful:
                        {
                            // Success does not clear ServerErrorMessage, so an earlier error text
                            // stays set.
                            this.IsPasswordChangedSuccessfully = true;
                            break;
                        }
                    case CloudChangePasswordResult.InvalidCredentials:
                        {
                            // Each server message assignment goes through DefineErrorMessage, but
                            // an invalid email or mismatched passwords still take priority over
                            // it.
                            this.ServerErrorMessage =
                                UITranslator.GetString(ProFitStringKeys.IDS_INCORRECT_CREDENTIALS);

                            break;
                        }
                    case CloudChangePasswordResult.IncorrectPasswordWithCount:
                        {
                            this.ServerErrorMessage =
                                string.Format(CultureInfo.CurrentCulture,
                                              UITranslator.GetString(ProFitStringKeys.IDS_INCORRECT_CREDENTIALS_WITH_COUNT),
                                              numberOfTries);

                            break;
                        }
                    case CloudChangePasswordResult.LockedOut:
                        {
                            this.ServerErrorMessage =
                                UITranslator.GetString(ProFitStringKeys.IDS_MAXIMUM_NUMBER_OF_SIGN_IN_ATTEMPTS_OCCURRED);

                            break;
                        }
                    case CloudChangePasswordResult.UnexpectedError:
                    // Any result value not listed above gets the same unexpected-error text.
                    default:
                        {
                            this.ServerErrorMessage =
                                UITranslator.GetString(ProFitStringKeys.IDS_AN_UNEXPECTED_ERROR_OCCURRED);

                            break;
                        }
                }
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
                this.IsPasswordChanging = false;
            }
        }

        private bool CanExecuteOk(object parameter)
        {
            // Two of the three conditions come from the view's PasswordChanged handler, not from
            // this class.
            return
                EmailHelper.IsEmailAddress(this.Email) &&
                !this.IsAnyPasswordEmpty &&
                this.NewAndConfirmPasswordsAreSame;
        }

        private static (string currentPassword,
                        string newPassword,
                        string confirmPassword) GetDataFromCommandParameters(object parameter)
        {
            // Requires exactly three items and every one a PasswordBox; anything else throws
            // ArgumentException.
            if (!(parameter is object[] objects) ||
                objects.Length != 3 ||
                !objects.All(x => x is PasswordBox))
            {
                throw new ArgumentException(nameof(parameter));
            }

            // Every item has already been checked, so OfType keeps all three in their original
            // order: index 0 is current, 1 is new and 2 is confirm, as the view builds them.
            var passwordBoxes =
                objects
                   .OfType<PasswordBox>()
                   .ToArray();

            return
                (passwordBoxes[0].Password,
                 passwordBoxes[1].Password,
                 passwordBoxes[2].Password);
        }

        /// <summary>
        /// A public delegate field, not an event; the host subscribes to it to learn that the user
        /// cancelled.
        /// </summary>
        public EventHandler<EventArgs> CancelCommandExecuted;

        private void ExecuteCancel(object parameter)
        {
            // With no subscriber, cancelling does nothing.
            this.CancelCommandExecuted?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Example: with a valid email, matching passwords and a server error shown, ErrorMessage
        /// is the server text and InitialErrorMessage has been cleared. Editing the email then
        /// clears the server text, so ErrorMessage falls back to the now-empty initial message.
        /// </summary>
        private void DefineErrorMessage()
        {
            if (!EmailHelper.IsEmailAddress(this.Email))
            {
                this.InitialErrorMessage = string.Empty;
                this.ErrorMessage = UITranslator.GetString(ProFitStringKeys.IDS_INCORRECT_EMAIL_ADDRESS);
                return;
            }

            if (!this.NewAndConfirmPasswordsAreSame)
            {
                this.InitialErrorMessage = string.Empty;
                this.ErrorMessage = UITranslator.GetString(ProFitStringKeys.IDS_PASSWORDS_DO_NOT_MATCH);
                return;
            }

            if (!string.IsNullOrEmpty(this.ServerErrorMessage))
            {
                this.InitialErrorMessage = string.Empty;
                this.ErrorMessage = this.ServerErrorMessage;
                return;
            }

            // Reached only when none of the higher-priority errors applies.
            this.ErrorMessage = this.InitialErrorMessage;
        }
        #endregion
    }
}
