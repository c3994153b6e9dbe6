/*
 * Runs a separate single sign-on through ICloudGallaVikSSOService. A click while idle does not
 * await the sign-in; it queues it on the current dispatcher at application-idle priority and
 * returns. IsSigningIn tracks the attempt and drives ButtonTitle. A CancellationTokenSource is
 * created per attempt and released in finally, so cancellation reaches only a running attempt.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using PRINOZO.Common.Logging;
using ProFit.Application.GlobalViews.Cloud.Common;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Cloud.SignIn.GallaVikSignIn
{
    /// <summary>
    /// View model for the separate GallaVik single sign-on; one button both starts and cancels it,
    /// depending on IsSigningIn.
    /// </summary>
    public class GallaVikSignInViewModel : BaseCloudViewModel
    {
        private bool _isSigningIn;
        private readonly ICloudGallaVikSSOService _cloudGallaVikSSOService;
        private CancellationTokenSource _cancellationTokenSource;
        
        /// <summary>
        /// Built without a can-execute predicate, so the cancel path does not depend on
        /// availability updates.
        /// </summary>
        public DelegateCommand ButtonClickCommand { get; }
        
        public bool IsSigningIn
        {
            get => _isSigningIn;
            set
            {
                // ButtonTitle is raised on every set, even when the value is unchanged.
                SetProperty(ref _isSigningIn, value);
                OnPropertyChanged(nameof(ButtonTitle));
            }
        }

        public string ButtonTitle => IsSigningIn ? UITranslator.GetString(ProFitStringKeys.SignIn_GallaVik_CancelSignIn) : UITranslator.GetString(ProFitStringKeys.SignIn_GallaVik_SignInButtonTitle);

        public GallaVikSignInViewModel(ICloudGallaVikSSOService cloudGallaVikSSOService) : base(null)
        {
            _cloudGallaVikSSOService = cloudGallaVikSSOService;
            ButtonClickCommand = new DelegateCommand(HandleClick);
        }

        private void HandleClick(object parameter)
        {
            if (IsSigningIn)
            {
                CancelSignIn();
            }
            else
            {
                // The returned operation is discarded, so HandleClick returns at once and the
                // sign-in starts when the dispatcher reaches ApplicationIdle priority.
                _ = Dispatcher.CurrentDispatcher.InvokeAsync(SignInAsync, DispatcherPriority.ApplicationIdle);
            }
        }

        private async Task SignInAsync()
        {
            // Set before the token source exists; a click in that short window calls CancelSignIn
            // with a null source, which does nothing.
            IsSigningIn = true;
            
            try
            {
                _cancellationTokenSource = new CancellationTokenSource();
                await _cloudGallaVikSSOService.GallaVikSignInAsync(_cancellationTokenSource.Token);
            }
            finally
            {
                // Disposed and cleared after success, failure or cancellation, so a later
                // CancelSignIn finds null.
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
                IsSigningIn = false;
            }
        }

        private void CancelSignIn()
        {
            _cancellationTokenSource?.Cancel();
        }
    }
}
