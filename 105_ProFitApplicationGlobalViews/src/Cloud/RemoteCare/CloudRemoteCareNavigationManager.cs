/*
 * Decides which cloud screen's view model is shown, and switches between them as sign-in, patient,
 * enrollment and invitation state change. Five view models are created once in the constructor and
 * reused. The CurrentViewModel setter deactivates the old one, records the matching model in the
 * model manager, activates the new one and raises CurrentViewModelChanged. StartMonitoring picks
 * the first screen and subscribes to service and view-model events; StopMonitoring removes those
 * subscriptions. GetCurrentViewModel fixes the order of choice: a sign-in screen when signed out,
 * then the enrolled patient, then a pending invitation, and finally the invite form.
 */
using System;
using ProFit.Application.GlobalViews.Cloud.Common;
using ProFit.Application.GlobalViews.Cloud.EnrolledPatient;
using ProFit.Application.GlobalViews.Cloud.InvitePatient;
using ProFit.Application.GlobalViews.Cloud.PatientInvitationStatus;
using ProFit.Application.GlobalViews.Cloud.SignIn;
using ProFit.Application.GlobalViews.Cloud.SignIn.GallaVikSignIn;
using ProFit.Application.GlobalViews.Toast;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Interfaces.Models;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.GlobalViews.Cloud.RemoteCare
{
	public class CloudRemoteCareNavigationManager
	{
		private readonly ICloudServiceManager _cloudServiceManager;
		private readonly ICloudModelManager _cloudModelManager;

		private readonly CloudSignInViewModel _cloudSignInViewModel;
		private readonly CloudInvitePatientViewModel _cloudInvitePatientViewModel;
		private readonly CloudPatientInvitationStatusViewModel _cloudPatientInvitationStatusViewModel;
		private readonly CloudEnrolledPatientViewModel _cloudEnrolledPatientViewModel;
		private readonly GallaVikSignInViewModel _gallaVikSignInViewModel;

		/// <summary>
		/// Starts null; SetCurrentViewModelState skips null, so the first assignment deactivates
		/// nothing.
		/// </summary>
		private BaseCloudViewModel _currentViewModel;

		public event EventHandler CurrentViewModelChanged;

		public BaseCloudViewModel CurrentViewModel
		{
			get => _currentViewModel;
			private set
			{
				// Assigning the same view model again is ignored, so re-running the selection
				// after an unrelated event neither reactivates the screen nor raises the change
				// event.
				if (_currentViewModel != value)
				{
					DeactivateCurrentViewModel();

					_currentViewModel = value;
					// Runs after _currentViewModel is updated because GetCurrentModel switches on
					// the new CurrentViewModel.
					_cloudModelManager.CurrentModel = GetCurrentModel();

					ActivateCurrentViewModel();

					CurrentViewModelChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private ICloudAuthenticationService CloudAuthenticationService => _cloudServiceManager.AuthenticationService;
        private IHimsaSsoAuthenticationService HimsaSsoAuthenticationService => _cloudServiceManager.HimsaSsoAuthenticationService;
		private ICloudDataService CloudDataService => _cloudServiceManager.DataService;
		private static OfficeSystemRoot OfficeSystemInstance => OfficeSystemRoot.Instance;

		private ICloudPatientInvitationStatusModel PatientInvitationStatusModel => _cloudModelManager.PatientInvitationStatusModel;
		private ICloudInvitePatientModel InvitePatientModel => _cloudModelManager.InvitePatientModel;

		public CloudRemoteCareNavigationManager(CommunicationsViewModel commViewModel, ICloudServiceManager cloudServiceManager, ICloudModelManager cloudModelManager, ICloudRemoteSessionManager cloudRemoteSessionManager)
		{
			_cloudServiceManager = cloudServiceManager.ThrowIfNull(nameof(cloudServiceManager));
			_cloudModelManager = cloudModelManager.ThrowIfNull(nameof(cloudModelManager));

			_cloudSignInViewModel = new CloudSignInViewModel(_cloudModelManager.SignInModel, CloudAuthenticationService, _cloudServiceManager.UrlService);
			_cloudInvitePatientViewModel = new CloudInvitePatientViewModel(InvitePatientModel, _cloudServiceManager.TokenGenerationService, CloudAuthenticationService);
			_cloudPatientInvitationStatusViewModel = new CloudPatientInvitationStatusViewModel(PatientInvitationStatusModel);
			_cloudEnrolledPatientViewModel = new CloudEnrolledPatientViewModel(commViewModel, cloudRemoteSessionManager, CloudDataService, _cloudServiceManager.UrlService);
			_gallaVikSignInViewModel = new GallaVikSignInViewModel(cloudServiceManager.GallaVikSSOService);
		}

		public void StartMonitoring()
		{
			CurrentViewModel = GetCurrentViewModel();
			// The setter already activates a newly chosen screen. When it sees no change, for
			// example when the same screen is picked as before StopMonitoring, this call
			// reactivates the one StopMonitoring deactivated.
			ActivateCurrentViewModel();

			// All three sources share one handler, which re-runs the selection in
			// GetCurrentViewModel.
			CloudAuthenticationService.CurrentUserChanged += OnCurrentViewModelUpdateRequested;
			OfficeSystemInstance.PatientChanged += OnCurrentViewModelUpdateRequested;
			CloudDataService.PatientEnrollStatusChanged += OnCurrentViewModelUpdateRequested;

			InvitePatientModel.InvitePatientCommandExecuted += OnInvitePatientCommandExecuted;

			_cloudPatientInvitationStatusViewModel.ResendInvitationCommandExecuted += OnResendPatientInvitationCommandExecuted;
		}

		public void StopMonitoring()
		{
			// CurrentViewModel stays assigned but inactive, so a later StartMonitoring can resume
			// it.
			DeactivateCurrentViewModel();

			CloudAuthenticationService.CurrentUserChanged -= OnCurrentViewModelUpdateRequested;
			OfficeSystemInstance.PatientChanged -= OnCurrentViewModelUpdateRequested;
			CloudDataService.PatientEnrollStatusChanged -= OnCurrentViewModelUpdateRequested;

			InvitePatientModel.InvitePatientCommandExecuted -= OnInvitePatientCommandExecuted;

			_cloudPatientInvitationStatusViewModel.ResendInvitationCommandExecuted -= OnResendPatientInvitationCommandExecuted;
		}

		private void OnCurrentViewModelUpdateRequested(object sender, EventArgs eventArgs)
		{
			CurrentViewModel = GetCurrentViewModel();
		}

		private void OnInvitePatientCommandExecuted(object sender, PatientInvitedEventArgs eventArgs)
		{
			// Copies the invitation result into the status model before switching, so the status
			// screen reads the new values when it activates.
			PatientInvitationStatusModel.RemoteProgrammingToken = eventArgs.RemoteProgrammingToken;
			PatientInvitationStatusModel.InvitationStatus = eventArgs.InvitationStatus;

			CurrentViewModel = _cloudPatientInvitationStatusViewModel;
		}

		private void OnResendPatientInvitationCommandExecuted(object sender, EventArgs eventArgs)
		{
			// Clears the previous recipient's country and phone so the invite form opens empty;
			// switching sets CurrentModel to InvitePatientModel, which GetCurrentViewModel checks.
			InvitePatientModel.CountryName = null;
			InvitePatientModel.CountryCode = null;
			InvitePatientModel.PhoneNumber = string.Empty;
			CurrentViewModel = _cloudInvitePatientViewModel;
		}

		private BaseCloudViewModel GetCurrentViewModel()
		{
			// With no signed-in user, nothing else is checked.
			if (CloudAuthenticationService.CurrentUser == null)
			{
				// The GallaVik sign-in screen replaces the standard one when that UI feature is
				// enabled.
				if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.GallaVikSSO))
				{
					return _gallaVikSignInViewModel;
				}

				return _cloudSignInViewModel;
			}

			// An enrolled patient takes priority over any pending invitation token.
			if (!string.IsNullOrEmpty(CloudDataService.EnrolledPatientId))
			{
				return _cloudEnrolledPatientViewModel;
			}

			// For example, after a resend the token is still set but CurrentModel is
			// InvitePatientModel, so a later user or patient change keeps the invite form instead
			// of jumping back to the status screen. The object cast makes this a reference
			// comparison.
			if (!string.IsNullOrEmpty(PatientInvitationStatusModel.RemoteProgrammingToken) && (object)_cloudModelManager.CurrentModel != InvitePatientModel)
			{
				return _cloudPatientInvitationStatusViewModel;
			}

			return _cloudInvitePatientViewModel;
		}

		private IBaseCloudModel GetCurrentModel()
		{
			switch (CurrentViewModel)
			{
				case CloudSignInViewModel _:
					return _cloudModelManager.SignInModel;

				case CloudInvitePatientViewModel _:
					return InvitePatientModel;

				case CloudPatientInvitationStatusViewModel _:
					return PatientInvitationStatusModel;

				// The enrolled-patient and GallaVik sign-in view models land here, so the
				// manager's CurrentModel becomes null for them.
				default:
					return null;
			}
		}

		private void ActivateCurrentViewModel()
		{
			SetCurrentViewModelState(isActive: true);
		}

		private void DeactivateCurrentViewModel()
		{
			SetCurrentViewModelState(isActive: false);
		}

		private void SetCurrentViewModelState(bool isActive)
		{
			// Guards the first activation, when no view model has been chosen yet.
			if (CurrentViewModel != null)
				CurrentViewModel.IsActive = isActive;
		}
	}
}
