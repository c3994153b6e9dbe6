/*
 * Drives the cloud sign-in screen. The view binds Email, PasswordLength and the commands, and the
 * password itself is read from the PasswordBox passed as the sign-in command parameter. There are
 * two sign-in routes: email and password through SignInAsync, and a single sign-on route where one
 * button starts the flow and also cancels it, followed by a second service call that turns the SSO
 * response into a cloud sign-in. Each outcome becomes translated text in the model's Error, which
 * OnModelPropertyChanged re-raises as ErrorMessage, and command availability is refreshed whenever
 * Email, PasswordLength or the SSO flags change. Reset password, sign-up and expired password only
 * open browser URLs, while a password-change-required result opens a modal change-password dialog.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Application.GlobalViews.Utils;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Application.MVC;
using ProFit.RemoteProgramming.Data.CloudResponses;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Interfaces.Models;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.GlobalViews.Cloud.Common;
using ProFit.Application.GlobalViews.Cloud.ChangePassword;
using ProFit.Application.GlobalViews.Navigation;

namespace ProFit.Application.GlobalViews.Cloud.SignIn
{
    public class CloudSignInViewModel : BaseCloudViewModel<ICloudSignInModel>
    {
        private readonly ICloudAuthenticationService _cloudAuthenticationService;
        private readonly ICloudUrlService _cloudUrlService;
        private readonly AsyncDelegateCommand _signInCommand;
        private readonly AsyncDelegateCommand _himsaButtonCommand;
        /// <summary>
        /// Created for each SSO attempt and cleared in that attempt's finally block, so it is
        /// non-null only while an attempt is running; cancelling outside an attempt does nothing.
        /// </summary>
        private CancellationTokenSource _himsaSsoCts;
        /// <summary>
        /// Only the password's length is kept here, as a public settable value; the password text
        /// is never stored in this view model and is read from the PasswordBox at sign-in.
        /// </summary>
        private int _passwordLength;
        /// <summary>
        /// Decides both the button label and whether HimsaButtonCommand starts or cancels.
        /// </summary>
        private bool _isHimsaSignInRunning;
        /// <summary>
        /// True from the moment the SSO response arrives until the attempt ends; while it is true,
        /// CanExecuteHimsaButtonCommand disables the button.
        /// </summary>
        private bool _isHimsaAuthCompleted;
        private IBasicLog _logger;

        /// <summary>
        /// Resolved through the application controller on every access instead of being injected.
        /// </summary>
        private static IAppSettingsManager _appSettingsManager => AppController.Instance.AppSettingsManager;

        public CloudSignInViewModel(ICloudSignInModel model, ICloudAuthenticationService cloudAuthenticationService, ICloudUrlService cloudUrlService) : base(model, null)
        {
            _cloudAuthenticationService = cloudAuthenticationService.ThrowIfNull(nameof(cloudAuthenticationService));
            _cloudUrlService = cloudUrlService.ThrowIfNull(nameof(cloudUrlService));
            
            _isHimsaSignInRunning = false;

            // Availability depends on Email and PasswordLength, so both of their change paths must
            // fire CanExecuteChanged on this command.
            _signInCommand = new AsyncDelegateCommand(ExecuteSignInAsync, CanExecuteSignIn);
            SignUpCommand = new DelegateCommand(ExecuteSignUp);
            ResetPasswordCommand = new DelegateCommand(ExecuteResetPassword);
            
            // The start/cancel toggle in ExecuteHimsaButtonCommandAsync needs the button to stay
            // clickable while an attempt is awaited; availability rests on
            // CanExecuteHimsaButtonCommand, and UseIsExecutingInCanExecute is switched off for the
            // same toggle.
            _himsaButtonCommand = new AsyncDelegateCommand(ExecuteHimsaButtonCommandAsync, CanExecuteHimsaButtonCommand) {UseIsExecutingInCanExecute = false};

            _logger = BasicLogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Stored on the model, not here; model changes come back through OnModelPropertyChanged,
        /// which raises Email and re-evaluates the sign-in command.
        /// </summary>
        public string Email
        {
            get { return Model.Email; }
            set { Model.Email = value; }
        }
        
        public int PasswordLength
        {
            get { return _passwordLength; }
            set
            {
                // SetProperty reports an actual change, so CanExecuteChanged fires only then; for
                // example, going from 0 to 1 enables sign-in when Email is not blank.
                if (SetProperty(ref _passwordLength, value, nameof(PasswordLength)))
                {
                    _signInCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Reads and writes the app-wide setting directly, so the choice outlives this view model;
        /// SetActive re-raises it when the screen is shown.
        /// </summary>
        public bool IsStaySignedInEnabled
        {
            get { return _appSettingsManager.IsAutomaticTelehearLoginEnabled; }
            set { _appSettingsManager.IsAutomaticTelehearLoginEnabled = value; }
        }

        public string ErrorMessage
        {
            get { return Model.Error; }
            set { Model.Error = value; }
        }

        public bool IsErrorMessageTemporary
        {
            get { return Model.IsErrorTemporary; }
            set { Model.IsErrorTemporary = value; }
        }
        
        public string HimsaButtonText
        {
            get
            {
                // Recomputed on every read; the IsHimsaSignInRunning setter raises this property
                // so the label flips between the sign-in and cancel texts.
                return !_isHimsaSignInRunning
                    ? UITranslator.GetString(ProFitStringKeys.CloudSignIn_SignInButton_Title)
                    : UITranslator.GetString(ProFitStringKeys.CloudSignIn_CancelSignInButton_Title);
            }
        }
        
        public bool IsHimsaSignInRunning
        {
            get => _isHimsaSignInRunning;
            set
            {
                if (SetProperty(ref _isHimsaSignInRunning, value, nameof(IsHimsaSignInRunning)))
                {
                    _himsaButtonCommand.FireCanExecuteChanged();
                    
                    OnPropertyChanged(nameof(HimsaButtonText));
                }
            }
        }

        public bool IsHimsaAuthCompleted
        {
            get => _isHimsaAuthCompleted;
            set
            {
                if (SetProperty(ref _isHimsaAuthCompleted, value, nameof(IsHimsaAuthCompleted)))
                {
                    _himsaButtonCommand.FireCanExecuteChanged();
                }
            }
        }

        public ICommand SignInCommand
        {
            get { return _signInCommand; }
        }

        public ICommand ResetPasswordCommand { get; }

        public ICommand SignUpCommand { get; }

        public ICommand HimsaButtonCommand
        {
            get { return _himsaButtonCommand; }
        }

        /// <summary>
        /// Prefills Email from the last successful email sign-in only when the model has none, then
        /// re-raises every bound value and both commands' availability so the view shows current
        /// state.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            if (Email == null)
            {
                Email = _appSettingsManager.LastLoggedCloudEmailAddress;
            }
            else
            {
                // Nothing is assigned in this branch, so the change notification is raised
                // directly.
                OnPropertyChanged(nameof(Email));
            }
            OnPropertyChanged(nameof(IsStaySignedInEnabled));
            OnPropertyChanged(nameof(ErrorMessage));
            OnPropertyChanged(nameof(IsErrorMessageTemporary));
            _signInCommand.FireCanExecuteChanged();
            _himsaButtonCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Maps model property names onto view-model names with ordinal comparison: Email stays
        /// Email, Error becomes ErrorMessage and IsErrorTemporary becomes IsErrorMessageTemporary;
        /// any other name gets only the base handling.
        /// </summary>
        protected override void OnModelPropertyChanged(string propertyName)
        {
            base.OnModelPropertyChanged(propertyName);

            if (string.Equals(propertyName, nameof(Email), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(Email));
                _signInCommand.FireCanExecuteChanged();
            }
            else if (string.Equals(propertyName, nameof(Model.Error), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(ErrorMessage));
            }
            else if (string.Equals(propertyName, nameof(Model.IsErrorTemporary), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(IsErrorMessageTemporary));
            }
        }

        /// <summary>
        /// Needs only a non-blank Email and a non-zero PasswordLength. The address format is
        /// checked later, inside ExecuteSignInAsync, so a malformed address still enables the
        /// button.
        /// </summary>
        private bool CanExecuteSignIn(object parameter)
        {
            return !string.IsNullOrWhiteSpace(Email) &&
                   PasswordLength > 0;
        }

        /// <summary>
        /// Disabled only during the second SSO phase; during the first phase it stays enabled so a
        /// click can cancel.
        /// </summary>
        private bool CanExecuteHimsaButtonCommand(object parameter)
        {
            return !IsHimsaAuthCompleted;
        }

        private async Task ExecuteHimsaButtonCommandAsync(object parameter)
        {
            // A click while an attempt runs cancels it; otherwise a new attempt starts.
            if (IsHimsaSignInRunning)
            {
                ExecuteCancelHimsaSignIn(parameter);
            }
            else
            {
                await ExecuteHimsaSignInAsync(parameter);
            }
        }

        private async Task ExecuteSignInAsync(object parameter)
        {
            // The parameter must be the PasswordBox; anything else throws ArgumentException before
            // the try block, so the catch below does not turn it into an error message.
            var passwordBox = parameter as PasswordBox;
            if (passwordBox == null)
            {
                throw new ArgumentException(nameof(parameter));
            }
            
            // Set only by the PasswordChangeRequired branch; it stays null for every other result
            // and on exceptions.
            string initialErrorMessageForChangePassword = null;
            
            try
            {
                // The wait cursor is restored when this using block ends, including on the early
                // return and on exceptions.
                using(ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
                {
                    // The format check happens here rather than in CanExecuteSignIn; returning
                    // skips the service call entirely.
                    if (!EmailHelper.IsEmailAddress(Email))
                    {
                        SetErrorMessage(ProFitStringKeys.CloudSignIn_InvalidEmailAddress_ErrorMessage);
                        return;
                    }
                    
                    // Any exception from the service goes to the catch below and becomes the
                    // unknown-error text.
                    var signInResult = await _cloudAuthenticationService.SignInAsync(Email, passwordBox.Password);
                    
                    switch (signInResult)
                    {
                        case CloudSignInResult.PasswordChangeRequired:
                            // No inline error is set here; the translated text is carried into the
                            // change-password dialog instead.
                            initialErrorMessageForChangePassword = UITranslator.GetString(ProFitStringKeys.CloudChangePassword_PasswordMustBeChanged_ErrorMessage);
                            break;
                        
                        case CloudSignInResult.CzoneLoginNotAllowed:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_CZoneLoginNotAllowed_ErrorMessage);
                            break;
                        
                        case CloudSignInResult.PasswordExpired:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_PasswordExpired_ErrorMessage);
                            // Shows the error and also opens the expired-password page in the
                            // browser for the current Email.
                            ExecuteExpiredPassword(Email);
                            break;
                        
                        case CloudSignInResult.EmailNotFound:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_InvalidLogin_ErrorMessage);
                            break;

                        case CloudSignInResult.InvalidPassword:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_InvalidPassword_ErrorMessage);
                            break;

                        case CloudSignInResult.InvalidCustomerId:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_InvalidCustomer_ErrorMessage);
                            break;
                        
                        case CloudSignInResult.EulaHasExpired:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_EulaHasExpired_ErrorMessage);
                            break;
                        
                        case CloudSignInResult.EmailNotVerified:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_EmailNotVerified_Message);
                            break;

                        case CloudSignInResult.HimsaEmailNotVerified:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_HimsaEmailNotVerified_Message);
                            break;

                        case CloudSignInResult.HimsaNoLinkedAccount:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_HimsaNoLinkedAccount_Message);
                            break;

                        case CloudSignInResult.CloudUserLogInAttemptSuccessful:
                            // Only success clears the password box and PasswordLength, which
                            // disables sign-in again, and stores Email so SetActive can prefill it
                            // next time.
                            ErrorMessage = string.Empty;
                            passwordBox.Clear();
                            PasswordLength = 0;
                            _appSettingsManager.LastLoggedCloudEmailAddress = Email;
                            break;
                        // Every result not listed, including HasMultipleOwners and InvalidLogin,
                        // which this route does not map, shows the unknown-error text.
                        default:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_UnknownError_ErrorMessage);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Logged at debug level with the message and stack trace; the user sees only the
                // generic unknown-error text.
                _logger.Debug($"{nameof(CloudSignInViewModel)} Error during Telehear Sign In: {e.Message}\n{e.StackTrace}");
                SetErrorMessage(ProFitStringKeys.CloudSignIn_UnknownError_ErrorMessage);
            }
            
            // Pop-open the change password modal once the using statement is over
            if (!string.IsNullOrEmpty(initialErrorMessageForChangePassword))
            {
                // ShowDialog inside ChangePassword blocks until the modal dialog closes.
                ChangePassword(initialErrorMessageForChangePassword);
            }
        }

        /// <summary>
        /// Runs in two phases. The first awaits the SSO response and can be cancelled through
        /// _himsaSsoCts and the toggle button. The second, with IsHimsaAuthCompleted true and the
        /// button disabled, turns that response into a cloud sign-in under the wait cursor. The
        /// finally block resets both flags and disposes the token source whatever the outcome.
        /// </summary>
        private async Task ExecuteHimsaSignInAsync(object parameter)
        {
            try
            {
                IsHimsaSignInRunning = true;
                IsHimsaAuthCompleted = false;
                
                // A new source for each attempt; ExecuteCancelHimsaSignIn cancels this one.
                _himsaSsoCts = new CancellationTokenSource();

                // The token covers only this first call; the second call below gets no token, so
                // nothing cancels it once the response has arrived.
                HimsaLoginResponse himsaResult = await _cloudAuthenticationService.SignInWithHimsaSingleSignOnAsync(_himsaSsoCts.Token);

                using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
                {
                    // Set before the second call so CanExecuteHimsaButtonCommand disables the
                    // button for the rest of the attempt.
                    IsHimsaAuthCompleted = true;

                    var signInResult = await _cloudAuthenticationService.SignIntoTelehearWithHimsaSsoLoginResponseAsync(himsaResult);

                    switch (signInResult)
                    {
                        case CloudSignInResult.CloudUserLogInAttemptSuccessful:
                            ErrorMessage = string.Empty;
                            break;

                        case CloudSignInResult.HasMultipleOwners:
                            // Handled like success on this route: only the error text is cleared.
                            ErrorMessage = string.Empty;
                            break;

                        case CloudSignInResult.InvalidLogin:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_InvalidLogin_ErrorMessage);
                            break;

                        case CloudSignInResult.HimsaNoLinkedAccount:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_HimsaNoLinkedAccount_Message);
                            break;

                        case CloudSignInResult.EmailNotVerified:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_EmailNotVerified_Message);
                            break;

                        case CloudSignInResult.HimsaEmailNotVerified:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_HimsaEmailNotVerified_Message);
                            break;
            
                        case CloudSignInResult.IsNotInCountry:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_AccountDenied_ErrorMessage);
                            break;

                        // These three results clear the inline error and show a popup instead.
                        case CloudSignInResult.IsArchived:
                        case CloudSignInResult.IsDisabledOrArchived:
                        case CloudSignInResult.IsDisabled:
                            ErrorMessage = string.Empty;
                            ShowTelehearSignInErrorPopup(signInResult);
                            break;

                        default:
                            SetErrorMessage(ProFitStringKeys.CloudSignIn_UnknownError_ErrorMessage);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug($"{nameof(CloudSignInViewModel)} Error during Himsa Authentication: {e.Message} \n{e.StackTrace}");

                // HttpListenerException is only logged and sets no error text; every other
                // exception type shows the unknown-error text.
                if (!(e is HttpListenerException))
                {
                    SetErrorMessage(ProFitStringKeys.CloudSignIn_UnknownError_ErrorMessage);
                }
            }
            finally
            {
                // Runs after success, error or cancellation, so a later click starts from fresh
                // state with the button enabled.
                _himsaSsoCts?.Dispose();
                _himsaSsoCts = null;
                IsHimsaSignInRunning = false;
                IsHimsaAuthCompleted = false;
            }
        }

        /// <summary>
        /// Signals cancellation to the first phase and resets both flags at once so the label
        /// reverts immediately; the finally block of ExecuteHimsaSignInAsync resets them again when
        /// the awaited call returns.
        /// </summary>
        private void ExecuteCancelHimsaSignIn(object parameter)
        {
            _himsaSsoCts?.Cancel();
            IsHimsaSignInRunning = false;
            IsHimsaAuthCompleted = false;
        }

        private void ExecuteResetPassword(object parameter)
        {
            BrowserLaunchHelper.LaunchDefaultBrowser(_cloudUrlService.GetResetPasswordUrl());
        }

        /// <summary>
        /// Passes Email to the change-password view model only if it is a valid address, otherwise
        /// an empty string, along with the initial message, and shows it in a modal top-most dialog
        /// centred on screen. The dialog force-closes when CancelCommandExecuted fires, and the
        /// handler is detached in finally once ShowDialog returns.
        /// </summary>
        private void ChangePassword(string initialErrorMessage)
        {
            var cloudChangePasswordViewModel = new CloudChangePasswordViewModel(_cloudAuthenticationService)
            {
                Email = EmailHelper.IsEmailAddress(Email) ? Email : string.Empty,
                InitialErrorMessage = initialErrorMessage,
            };

            var dialog = new TopMostDialog();
            dialog.Title = UITranslator.GetString(ProFitStringKeys.CloudChangePassword_ViewTitle);
            dialog.Content = new CloudChangePasswordView
            {
                DataContext = cloudChangePasswordViewModel
            };
            dialog.ShowSystemMenu = false;
            dialog.ShowInTaskbar = true;
            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            
            EventHandler<EventArgs> closeDialog = (sender, args) => dialog.ForceClose();
            try
            {
                cloudChangePasswordViewModel.CancelCommandExecuted += closeDialog;
                dialog.SetModal(true);
                dialog.ShowDialog();
            }
            finally
            {
                cloudChangePasswordViewModel.CancelCommandExecuted -= closeDialog;
            }
        }

        private void ExecuteSignUp(object parameter)
        {
            BrowserLaunchHelper.LaunchDefaultBrowser(_cloudUrlService.GetSignUpUrl());
        }

        private void ExecuteExpiredPassword(string email)
        {
            BrowserLaunchHelper.LaunchDefaultBrowser(_cloudUrlService.GetExpiredPasswordUrl(email));
        }

        private void SetErrorMessage(ProFitStringKeys cloudStringKey)
        {
            // Looks up the translated text for the key and writes it to the model's Error, which
            // reaches the view through OnModelPropertyChanged.
            ErrorMessage = UITranslator.GetString(cloudStringKey);
        }

        /// <summary>
        /// IsDisabled shows the disabled message plus a markdown-style link to the
        /// manage-app-connections URL, with a browser command resolver. IsArchived shows the
        /// disabled message plus further link text, with the same two buttons. IsDisabledOrArchived
        /// shows a plain status-check message, and any other result shows nothing.
        /// </summary>
        private void ShowTelehearSignInErrorPopup(CloudSignInResult signInResult)
        {
            if (signInResult == CloudSignInResult.IsDisabled)
            {
                SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                    $"{UITranslator.GetString(ProFitStringKeys.CloudSignIn_DisabledUser_ErrorMessage)}\n[{UITranslator.GetString(ProFitStringKeys.CloudSignIn_ManageAppConnections_LinkText)}]({_cloudUrlService.GetNoahEsPortalManageAppConnectionsUrl()} \"{UITranslator.GetString(ProFitStringKeys.CloudSignIn_ManageAppConnections_LinkToolTip)}\")",
                    UITranslator.GetString(ProFitStringKeys.ZoneTriage_LaunchNoahEs_ButtonLabel),
                    UITranslator.GetString(ProFitStringKeys.DialogBox_OK),
                    true,
                    CustomMessageBoxIcon.Information, 
                    "",
                    null,
                    true,
                    new DefaultBrowserUriCommandResolver());
                return;
            }

            if (signInResult == CloudSignInResult.IsArchived)
            {
                SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                    UITranslator.GetString(ProFitStringKeys.CloudSignIn_DisabledUser_ErrorMessage) + "\n" + UITranslator.GetString(ProFitStringKeys.CloudSignIn_NoahESUpdateLinkCodes),
                    UITranslator.GetString(ProFitStringKeys.ZoneTriage_LaunchNoahEs_ButtonLabel),
                    UITranslator.GetString(ProFitStringKeys.DialogBox_OK),
                    true,
                    CustomMessageBoxIcon.Information, 
                    "");
                return;
            }

            if (signInResult == CloudSignInResult.IsDisabledOrArchived)
            {
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringKeys.CloudSignIn_CheckTelehearApplicationUserStatus),
                    "");
            }
        }
    }
}
