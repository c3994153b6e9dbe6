/*
 * Drives a password-reset request form. The user enters an email, and the send command checks its
 * format and asks the cloud authentication service to send a reset request in the current locale.
 * It then maps the returned status onto IsEmailSent and a translated ErrorMessage for the view.
 * The cancel command only invokes CancelCommandExecuted, leaving the response to whoever
 * subscribed. The send command's enabled state follows Email, because the setter re-raises
 * CanExecuteChanged after each change.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.GlobalViews.Utils;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Data.Enums;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Application.GlobalViews.Cloud.ResetPassword
{
    public class CloudResetPasswordViewModel : PropertyChangedViewModel
    {
        private readonly ICloudAuthenticationService _cloudAuthenticationService;
        private readonly AsyncDelegateCommand _sendRequestCommand;
        private string _email;
        private string _errorMessage;

        private bool _isEmailSent;

        public CloudResetPasswordViewModel(ICloudAuthenticationService cloudAuthenticationService)
        {
            _cloudAuthenticationService = cloudAuthenticationService.ThrowIfNull(nameof(cloudAuthenticationService));

            _sendRequestCommand = new AsyncDelegateCommand(ExecuteSendRequest, CanExecuteSendRequest);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (!string.Equals(_email, value, StringComparison.Ordinal))
                {
                    _email = value;
                    OnPropertyChanged();
                    _sendRequestCommand.FireCanExecuteChanged();
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                if (!string.Equals(_errorMessage, value, StringComparison.Ordinal))
                {
                    _errorMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsEmailSent
        {
            get { return _isEmailSent; }
            private set { SetProperty(ref _isEmailSent, value); }
        }

        public ICommand SendRequestCommand { get { return _sendRequestCommand; } }

        public ICommand CancelCommand { get; }

        public EventHandler<EventArgs> CancelCommandExecuted;

        private bool CanExecuteSendRequest(object parameter)
        {
            // Only blankness is checked here: "   " keeps the command disabled. A malformed but
            // non-blank address is rejected later in ExecuteSendRequest with a translated error.
            return !string.IsNullOrWhiteSpace(Email);
        }

        private async Task ExecuteSendRequest(object parameter)
        {
            try
            {
                // The busy cursor is restored in the finally block. This covers the early
                // invalid-email return and the case where the service call throws, which is not
                // caught here.
                ApplicationCursorManager.SetCursor(CursorType.Busy);

                if (!EmailHelper.IsEmailAddress(Email))
                {
                    SetResetPasswordStatus(false, ProFitStringKeys.Cloud_InvitePatientViewModel_InvalidEmail);
                    return;
                }

                // ConfigureAwait(true) resumes on the captured context, so the property changes
                // below are raised there rather than on a pool thread.
                var passwordResetStatus = await _cloudAuthenticationService.SendPasswordResetRequestAsync(Email, TranslationContext.CurrentLocale).ConfigureAwait(true);
                switch (passwordResetStatus)
                {
                    case PasswordResetStatus.OK:
                        SetResetPasswordStatus(true, string.Empty);
                        break;
                    case PasswordResetStatus.EmailNotFound:
                        SetResetPasswordStatus(false, ProFitStringKeys.Cloud_InvitePatientViewModel_EmailDoesNotHaveAccount);
                        break;
                    // Any status other than OK and EmailNotFound falls to the generic failure
                    // message.
                    default:
                        SetResetPasswordStatus(false, ProFitStringKeys.Cloud_InvitePatientViewModel_UnableToSendRequest);
                        break;
                }
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);
            }
        }

        private void ExecuteCancel(object parameter)
        {
            CancelCommandExecuted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Translates the key through UITranslator and hands the text to the string overload, which
        /// assigns IsEmailSent before ErrorMessage.
        /// </summary>
        private void SetResetPasswordStatus(bool isEmailSent, ProFitStringKeys cloudStringKey)
        {
            SetResetPasswordStatus(isEmailSent, UITranslator.GetString(cloudStringKey));
        }

        private void SetResetPasswordStatus(bool isEmailSent, string errorMessage)
        {
            IsEmailSent = isEmailSent;
            ErrorMessage = errorMessage;
        }
    }
}
