/*
 * Backs the enrolled patient view with two actions: starting a remote programming session for the
 * cloud service's enrolled patient, and opening that patient's profile page in the default
 * browser. Starting a session needs a confirmation and is blocked while a live fitting has been
 * launched or the application is in a fitting session. While active, the view model listens to the
 * CommunicationsViewModel's fitting-type event so the start command's enabled state is
 * re-evaluated. The other services are required, but the CommunicationsViewModel may be null.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ProFit.Application.GlobalViews.Cloud.Common;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Utils;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.RemoteProgramming.Interfaces;
using PRINOZO.Common.Extensions.System;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Cloud.EnrolledPatient
{
    public class CloudEnrolledPatientViewModel : BaseCloudViewModel
    {
        private readonly CommunicationsViewModel _commViewModel;
        private readonly ICloudRemoteSessionManager _cloudRemoteSessionManager;
        private readonly ICloudDataService _cloudDataService;
        private readonly ICloudUrlService _cloudUrlService;
        private readonly AsyncDelegateCommand _startRemoteProgrammingSessionCommand;

        public CloudEnrolledPatientViewModel(
            CommunicationsViewModel commViewModel,
            ICloudRemoteSessionManager cloudRemoteSessionManager,
            ICloudDataService cloudDataService,
            ICloudUrlService cloudUrlService
        ) : base(null)
        {
            _commViewModel = commViewModel;
            _cloudRemoteSessionManager = cloudRemoteSessionManager.ThrowIfNull(nameof(cloudRemoteSessionManager));
            _cloudDataService = cloudDataService.ThrowIfNull(nameof(cloudDataService));
            _cloudUrlService = cloudUrlService.ThrowIfNull(nameof(cloudUrlService));

            _startRemoteProgrammingSessionCommand = new AsyncDelegateCommand(ExecuteStartRemoteProgrammingSessionAsync, CanExecuteStartRemoteProgrammingSession);
            OpenCloudProfileCommand = new DelegateCommand(ExecuteOpenCloudProfile);
        }

        public ICommand StartRemoteProgrammingSessionCommand => _startRemoteProgrammingSessionCommand;
        public ICommand OpenCloudProfileCommand { get; }

        /// <summary>
        /// With no CommunicationsViewModel the first test passes, because null is not true, so only
        /// the application's fitting session state decides.
        /// </summary>
        private bool CanExecuteStartRemoteProgrammingSession(object parameter)
        {
            return _commViewModel?.HasLiveFittingBeenLaunched != true && !AppController.Instance.IsInFittingSession;
        }

        private async Task ExecuteStartRemoteProgrammingSessionAsync(object parameter)
        {
            // Nothing is sent unless the user picks the yes button.
            if (!ShowStartRemoteProgrammingSessionConfirmation())
            {
                return;
            }

            // Because of ConfigureAwait(false), any code added after this await may run off the UI
            // thread.
            await _cloudRemoteSessionManager.InitiateRemoteSessionAsync(_cloudDataService.EnrolledPatientId).ConfigureAwait(false);
        }

        private static bool ShowStartRemoteProgrammingSessionConfirmation()
        {
            var headerText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringCloudEnrolledPatientViewModelStartRemoteProgrammingSessionConfirmationHeader);
            var captionText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringStartRemoteSessionMessageBoxCaptionText);
            var yesButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringCloudEnrolledPatientViewModelStartRemoteProgrammingSessionConfirmationYesButton);
            var noButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringStartRemoteSessionMessageBoxNoButtonText);

            var confirmationResult = SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                captionText,
                headerText,
                yesButtonText,
                true,
                noButtonText,
                false,
                CustomMessageBoxIcon.None,
                string.Empty);
            // Confirmation counts only when the returned string matches the yes button text
            // exactly, by ordinal comparison; any other result, such as the no text, gives false.
            return string.Equals(confirmationResult, yesButtonText, StringComparison.Ordinal);
        }

        private void ExecuteOpenCloudProfile(object parameter)
        {
            // The profile URL is built from both the enrolled patient's ID and the audiologist ID
            // held by the data service.
            var patientProfileUrl = _cloudUrlService.GetPatientProfileUrl(_cloudDataService.EnrolledPatientId, _cloudDataService.EnrolledPatientAudiologistId);
            BrowserLaunchHelper.LaunchDefaultBrowser(patientProfileUrl);
        }

        protected override void SetActive()
        {
            base.SetActive();

            if (_commViewModel != null)
            {
                _commViewModel.LaunchedLiveFittingTypeChanged += CommViewModel_LaunchedLiveFittingTypeChanged;
            }

            // The fitting state may have changed while no handler was attached, so the command's
            // enabled state is refreshed on every activation.
            _startRemoteProgrammingSessionCommand.FireCanExecuteChanged();
        }

        protected override void SetInactive()
        {
            if (_commViewModel != null)
            {
                _commViewModel.LaunchedLiveFittingTypeChanged -= CommViewModel_LaunchedLiveFittingTypeChanged;
            }

            base.SetInactive();
        }

        private void CommViewModel_LaunchedLiveFittingTypeChanged(object sender, EventArgs e)
        {
            // Each change of launched fitting type can enable or disable the start button, so WPF
            // is told to query CanExecute again.
            _startRemoteProgrammingSessionCommand.FireCanExecuteChanged();
        }
    }
}
