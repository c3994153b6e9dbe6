/*
 * Hosts the cloud remote-care area: it owns a navigation manager, republishes that manager's
 * current view model, and offers a sign-out command. Activation subscribes to session-status and
 * navigation changes and starts the manager's monitoring; deactivation removes those
 * subscriptions. The signed-in flag and the user name read the authentication service on every
 * get. They are re-announced whenever the navigation manager switches screens, and that includes
 * sign-in and sign-out through its user-change subscription.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ProFit.Application.GlobalViews.Cloud.EnrolledPatient;
using ProFit.Application.GlobalViews.Cloud.InvitePatient;
using ProFit.Application.GlobalViews.Cloud.PatientInvitationStatus;
using ProFit.Application.GlobalViews.Cloud.SignIn;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Configuration;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Interfaces.Models;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.GlobalViews.Cloud.RemoteCare
{
	public class CloudRemoteCareViewModel : ViewModelBase
	{
		private readonly ICloudServiceManager _cloudServiceManager;
		private readonly CloudRemoteCareNavigationManager _remoteCareNavigationManager;
		private readonly ICloudRemoteSessionManager _cloudRemoteSessionManager;

		private static IAppSettingsManager _appSettingsManager => AppController.Instance.AppSettingsManager;

		private readonly AsyncDelegateCommand _signOutCommand;

		public CloudRemoteCareViewModel(CommunicationsViewModel commViewModel, ICloudServiceManager cloudServiceManager, ICloudModelManager cloudModelManager, ICloudRemoteSessionManager cloudRemoteSessionManager) :base() 
		{
            _cloudServiceManager = cloudServiceManager.ThrowIfNull(nameof(cloudServiceManager));
			_cloudRemoteSessionManager = cloudRemoteSessionManager.ThrowIfNull(nameof(cloudRemoteSessionManager));
            _remoteCareNavigationManager = new CloudRemoteCareNavigationManager(commViewModel, cloudServiceManager, cloudModelManager, cloudRemoteSessionManager);
			// CanExecuteSignOut is re-queried only through FireCanExecuteChanged calls made on
			// activation, on session-status changes and on screen changes.
			_signOutCommand = new AsyncDelegateCommand(ExecuteSignOut, CanExecuteSignOut);
		}

		public bool IsCloudUserSignedIn => _currentCloudUser != null;
		public string CurrentUserFullName => _currentCloudUser?.Audiologist.Public.FullName ?? string.Empty;

		public PropertyChangedViewModel CurrentViewModel => _remoteCareNavigationManager.CurrentViewModel;
		public ICommand SignOutCommand => _signOutCommand;

		private ICloudUser _currentCloudUser => _cloudServiceManager.AuthenticationService.CurrentUser;

		private bool CanExecuteSignOut(object parameter)
		{
			// Sign-out needs a signed-in user and is blocked while the remote session status is
			// anything other than NotInSession.
			return IsCloudUserSignedIn && _cloudRemoteSessionManager.RemoteSessionStatus == CloudRemoteSessionStatus.NotInSession;
		}

		private async Task ExecuteSignOut(object parameter)
		{
			try
			{
				ApplicationCursorManager.SetCursor(CursorType.Wait);
				// For users who signed in through GallaVik, that sign-on is ended first, before
				// the cloud sign-out is awaited.
				if (_currentCloudUser.IsGallaVikSSOUser)
				{
                    _cloudServiceManager.GallaVikSSOService.GallaVikSignOut();
                }
				await _cloudServiceManager.AuthenticationService.SignOutAsync();
			}
			finally
			{
				// Runs in finally, so automatic login is turned off and the wait cursor restored
				// even if sign-out throws.
				_appSettingsManager.IsAutomaticTelehearLoginEnabled = false;
				ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
			}

		}

		private void CloudRemoteSessionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only status changes matter, since that is the session property CanExecuteSignOut
			// reads.
			if(e.PropertyName == nameof(_cloudRemoteSessionManager.RemoteSessionStatus))
			{
				_signOutCommand.FireCanExecuteChanged();
			}
		}

		protected override void SetActive()
		{
			base.SetActive();

			// Handlers are attached before StartMonitoring so the change event raised when it
			// picks the first screen is already observed.
			_cloudRemoteSessionManager.PropertyChanged += CloudRemoteSessionManager_PropertyChanged;
            _remoteCareNavigationManager.CurrentViewModelChanged += OnCurrentViewModelChanged;
			_remoteCareNavigationManager.StartMonitoring();

			// Session status and user may have changed while no handlers were attached, so command
			// availability is re-evaluated.
			_signOutCommand.FireCanExecuteChanged();
		}

		protected override void SetInactive()
		{
			_cloudRemoteSessionManager.PropertyChanged -= CloudRemoteSessionManager_PropertyChanged;
            _remoteCareNavigationManager.CurrentViewModelChanged -= OnCurrentViewModelChanged;
			_remoteCareNavigationManager.StopMonitoring();

			base.SetInactive();
		}

        private void OnCurrentViewModelChanged(object sender, System.EventArgs eventArgs)
        {

			OnPropertyChanged(nameof(IsCloudUserSignedIn));
			OnPropertyChanged(nameof(CurrentUserFullName));
			OnPropertyChanged(nameof(CurrentViewModel));

			// Screen switches follow sign-in and sign-out, so the command's availability is
			// refreshed too.
			_signOutCommand.FireCanExecuteChanged();

        }
    }
}
