/*
 * Backs the get-started screen: whether a patient is defined and their name, the switch-patient
 * command, the audiogram button and the communications panel. When the cloud provider reports
 * support, it also backs a remote-care sub view model. SetActive attaches event handlers and
 * SetInactive detaches the same ones, so the handlers only drive property notifications while the
 * screen is active. The two methods must stay symmetric, or handlers pile up. Cloud session status
 * changes also set or clear the launched live fitting type on the communications view model. The
 * support flag is read again in each of these methods rather than stored.
 */
using System;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.GlobalViews.Cloud.RemoteCare;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;
using Zenrovio.Shared.Framework.MVVM;

using ProFitStringEnums;

namespace ProFit.Application.GlobalViews.GetStarted
{
    public class GetStartedViewModel : ViewModelBase
    {
        private readonly ICloudFeatureAvailabilityProvider _cloudFeatureAvailabilityProvider;

        /// <summary>
        /// This field and CloudRemoteCareViewModel are assigned only when cloud remote programming
        /// is supported and otherwise stay null. Their uses in this class sit behind that same
        /// support check or a null-conditional.
        /// </summary>
        private ICloudRemoteSessionManager _cloudRemoteSessionManager;
        private bool _isCloudRemoteProgrammingEnabled;

        /// <summary>
        /// Holds the last status this object observed, so a change from Connected to Disabled can
        /// be told apart from Disabled following any other status. It starts as Disabled.
        /// </summary>
        private CloudRemoteSessionStatus _previousCloudSessionStatus = CloudRemoteSessionStatus.Disabled;

        /// <summary>
        /// Looked up through the application controller on every access rather than stored in a
        /// field.
        /// </summary>
        private static IAppSettingsManager AppSettingsManager => AppController.Instance.AppSettingsManager;

        public GetStartedViewModel(CommunicationsViewModel commViewModel,
            ICloudFeatureAvailabilityProvider cloudFeatureAvailabilityProvider,
            ICloudRemoteSessionManager cloudRemoteSessionManager, ICloudServiceManager cloudServiceManager, ICloudModelManager cloudModelManager, IButtonCommand changePatientCommand, IButtonViewModel audiogramButtonViewModel) :
            base(null)
        {
            CommunicationsViewModel = commViewModel;
            SwitchPatientsCommand = changePatientCommand;
            AudiogramButtonViewModel = audiogramButtonViewModel;
            // Only the availability provider is null-checked here, and a null throws. That
            // provider is dereferenced on every activation and deactivation, whereas the session
            // manager is stored only when support is reported.
            _cloudFeatureAvailabilityProvider = cloudFeatureAvailabilityProvider.ThrowIfNull(nameof(cloudFeatureAvailabilityProvider));

            if (_cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported)
            {
                IsCloudRemoteProgrammingEnabled = _cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabled;
                _cloudRemoteSessionManager = cloudRemoteSessionManager;
                CloudRemoteCareViewModel = new CloudRemoteCareViewModel(commViewModel, cloudServiceManager, cloudModelManager, cloudRemoteSessionManager);
            }

        }


        /// <summary>
        /// The null-conditional yields Disabled only when no session manager was assigned, which is
        /// the case when cloud remote programming is unsupported.
        /// </summary>
        public CloudRemoteSessionStatus CloudRemoteSessionStatus => _cloudRemoteSessionManager?.RemoteSessionStatus ?? CloudRemoteSessionStatus.Disabled;

        public IButtonViewModel AudiogramButtonViewModel { get; set; }

        /// <summary>
        /// A patient counts as defined only when a current client exists and has a non-empty last
        /// name; a client with a first name alone counts as undefined.
        /// </summary>
        public bool IsPatientDefined => !string.IsNullOrEmpty(OfficeSystemRoot.Instance.CurrentClient?.LastName);

        public string PatientName
        {
            get
            {
                // When the full name is null, empty or whitespace, the translated select-patient
                // label is shown instead.
                return string.IsNullOrWhiteSpace(OfficeSystemRoot.Instance.CurrentClient.FullName) ? UITranslator.GetString(ProFitStringKeys.SelectPatientLabel) : OfficeSystemRoot.Instance.CurrentClient.FullName;
            }
        }

        public IButtonCommand SwitchPatientsCommand { get; }

        public bool CanSwitchPatients => OfficeSystemRoot.Instance.SupportsSwitchingClients;

        public bool IsCloudRemoteProgrammingEnabled
        {
            get => _isCloudRemoteProgrammingEnabled;
            private set => SetProperty(ref _isCloudRemoteProgrammingEnabled, value);
        }

        /// <summary>
        /// The expanded state lives in the application settings manager, not in this object.
        /// Changes made elsewhere arrive through ApplicationSettingChangedEventHandler.
        /// </summary>
        public bool IsCloudRemoteCareViewExpanded
        {
            get => AppSettingsManager.IsCloudRemoteCareViewExpanded;
            set => AppSettingsManager.IsCloudRemoteCareViewExpanded = value;
        }

        public CommunicationsViewModel CommunicationsViewModel { get; }

        public CloudRemoteCareViewModel CloudRemoteCareViewModel { get; private set; }

        /// <summary>
        /// Handles both PatientChanged and PatientUpdated, re-raising the two patient-dependent
        /// properties so bindings re-read them.
        /// </summary>
        private void Instance_PatientChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsPatientDefined));
            RaisePropertyChanged(nameof(PatientName));
        }

        protected override void SetActive()
        {
            // Discovery is reset on every activation; SetInactive stops wireless discovery again.
            CommunicationsViewModel.ResetDiscovery();

            OfficeSystemRoot.Instance.PatientChanged += Instance_PatientChanged;
            OfficeSystemRoot.Instance.PatientUpdated += Instance_PatientChanged;
            
            // Raised right away because the patient may have changed while the screen was inactive
            // and its handlers were detached.
            RaisePropertyChanged(nameof(IsPatientDefined));
            RaisePropertyChanged(nameof(PatientName));

            if (_cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported)
            {
                // These three handlers are attached only when support is reported, and SetInactive
                // detaches them under the same condition.
                _cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged += OnIsCloudRemoteProgrammingEnabledChanged;

                _cloudRemoteSessionManager.PropertyChanged += CloudRemoteSessionManagerOnPropertyChanged;

                AppSettingsManager.ApplicationSettingChanged += ApplicationSettingChangedEventHandler;

                // Update any IsCloudRemoteProgrammingEnabled dependencies
                OnIsCloudRemoteProgrammingEnabledChanged(null, EventArgs.Empty);

                // Ensure these are updated
                OnPropertyChanged(nameof(CloudRemoteSessionStatus));
                // Pushes the current values to bindings, since changes made while inactive were
                // not observed.
                OnPropertyChanged(nameof(IsCloudRemoteCareViewExpanded));
            }
        }

        /// <summary>
        /// Reverses SetActive by removing every handler it attached, so activating again does not
        /// register duplicates.
        /// </summary>
        protected override void SetInactive()
        {
            OfficeSystemRoot.Instance.PatientChanged -= Instance_PatientChanged;
            OfficeSystemRoot.Instance.PatientUpdated -= Instance_PatientChanged;

            if (_cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported)
            {
                _cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged -= OnIsCloudRemoteProgrammingEnabledChanged;
                _cloudRemoteSessionManager.PropertyChanged -= CloudRemoteSessionManagerOnPropertyChanged;
                AppSettingsManager.ApplicationSettingChanged -= ApplicationSettingChangedEventHandler;
                // Forced false here whatever the enabled flag says; SetActive restores it through
                // OnIsCloudRemoteProgrammingEnabledChanged.
                CloudRemoteCareViewModel.IsActive = false;
            }

            // When the view becomes inactive, we need to stop the discovery process for the communications panel.
            CommunicationsViewModel.StopWirelessDiscovery();
        }

        /// <summary>
        /// Update any dependencies for IsCloudRemoteProgrammingEnabled so it updates the UI immediately.
        /// This is important when a change is made in the setup view.
        /// </summary>
        private void OnIsCloudRemoteProgrammingEnabledChanged(object sender, EventArgs eventArgs)
        {
            // Copies the provider's current flag and makes the remote-care view model active
            // exactly when that flag is enabled. SetActive calls this with a null sender to bring
            // the state in line on activation.
            IsCloudRemoteProgrammingEnabled = _cloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabled;
            CloudRemoteCareViewModel.IsActive = IsCloudRemoteProgrammingEnabled;
        }

        private void CloudRemoteSessionManagerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Only RemoteSessionStatus changes from an ICloudRemoteSessionManager sender are
            // handled; every other property name is ignored.
            if (sender is ICloudRemoteSessionManager cloudRemoteSessionManager && eventArgs.PropertyName == nameof(cloudRemoteSessionManager.RemoteSessionStatus))
            {
                // Connected marks the communications panel as running a remote fitting. The type
                // is cleared only on a change from Connected to Disabled. A Disabled status that
                // follows any other status leaves the type as it was.
                if (cloudRemoteSessionManager.RemoteSessionStatus == CloudRemoteSessionStatus.Connected)
                {
                    CommunicationsViewModel.LaunchedLiveFittingType = Framework.Communications.FittingType.RemoteFitting;
                }
                else if (cloudRemoteSessionManager.RemoteSessionStatus == CloudRemoteSessionStatus.Disabled
                         && _previousCloudSessionStatus == CloudRemoteSessionStatus.Connected)
                {
                    CommunicationsViewModel.LaunchedLiveFittingType = null;
                }

                // Recorded after the comparison so the next event sees this status as the previous
                // one.
                _previousCloudSessionStatus = cloudRemoteSessionManager.RemoteSessionStatus;

                OnPropertyChanged(nameof(CloudRemoteSessionStatus));
            }
        }

        private void ApplicationSettingChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Ensure the UI gets updated if there are any changes to the cloud care panel.
            // This might be triggered outside of the UI
            if (string.Equals(nameof(IsCloudRemoteCareViewExpanded), eventArgs.PropertyName, StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(IsCloudRemoteCareViewExpanded));
            }
        }


    }
}
