/*
 * Collects a patient's phone number, country and optional trial period, then sends a remote
 * programming invitation by SMS. Every patient field is stored on the ICloudInvitePatientModel.
 * The model's change events come back through OnModelPropertyChanged, which re-raises the matching
 * view property, clears the error on phone or country edits, keeps the trial items in step and
 * re-evaluates the invite command. Inviting validates the number, generates a token, sends it by
 * SMS and hands the token to the model.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.GlobalViews.Cloud.Common;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Interfaces.Models;
using ProFit.RemoteProgramming.Utils;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Cloud.InvitePatient
{
    public class CloudInvitePatientViewModel : BaseCloudViewModel<ICloudInvitePatientModel>
    {
        private readonly ICloudTokenGenerationService _tokenGenerationService;
        private readonly ICloudAuthenticationService _cloudAuthenticationService;
        private readonly AsyncDelegateCommand _invitePatientCommand;
        private TrialPeriodItemViewModel _trialPeriodItemViewModel;
        private string _region;
        private string _country;

        public CloudInvitePatientViewModel(ICloudInvitePatientModel model, ICloudTokenGenerationService tokenGenerationService, ICloudAuthenticationService cloudAuthenticationService)
            : base(model, null)
        {
            _tokenGenerationService = tokenGenerationService.ThrowIfNull(nameof(tokenGenerationService));
            _cloudAuthenticationService = cloudAuthenticationService.ThrowIfNull(nameof(cloudAuthenticationService));
            // One item per length the model offers, built once; later start-date changes are
            // pushed into these same items.
            AvailableTrialPeriods = new ObservableCollection<TrialPeriodItemViewModel>(
                model.AvailableTrialPeriods.Select(x => new TrialPeriodItemViewModel(x))
            );

            _invitePatientCommand = new AsyncDelegateCommand(ExecuteInvitePatient, CanExecuteInvitePatient);
        }

        public string OrganizationType => _cloudAuthenticationService.CurrentUser.Audiologist.Public.OrganizationType;
        public bool TrialViewEnabled => string.Equals(OrganizationType, "patientManagement");
        public string PatientCountryCode
        {
            get => Model.CountryCode;
            set => Model.CountryCode = value;
        }

        public string PatientCountryName
        {
            get => Model.CountryName;
            set => Model.CountryName = value;
        }

        public string PatientPhoneNumber
        {
            get => Model.PhoneNumber;
            set => Model.PhoneNumber = value;
        }

        public bool IsTrialPatient
        {
            get => Model.IsTrialPatient;
            set => Model.IsTrialPatient = value;
        }

        public DateTime TrialPeriodStartDate
        {
            get => Model.TrialPeriodStartDate;
            set => Model.TrialPeriodStartDate = value;
        }

        /// <summary>
        /// Read anew on each access, so it follows the current day.
        /// </summary>
        public DateTime TrialPeriodMinDate => DateTime.Today;

        public TrialPeriodItemViewModel TrialPeriodItemViewModel
        {
            get => _trialPeriodItemViewModel;
            set
            {
                // The model is written only on a real change. That write comes back as a
                // TrialPeriodLength change, UpdateTrialPeriodItem sets the same item again,
                // SetProperty returns false and the round trip ends.
                if (SetProperty(ref _trialPeriodItemViewModel, value))
                {
                    Model.TrialPeriodLength = _trialPeriodItemViewModel.TrialPeriodLengthInDays;
                }
            }
        }

        public ObservableCollection<TrialPeriodItemViewModel> AvailableTrialPeriods { get; }

        public string ErrorMessage
        {
            get => Model.Error;
            private set => Model.Error = value;
        }

        public System.Windows.Input.ICommand InvitePatientCommand => _invitePatientCommand;

        public string Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }

        public string Country
        {
            get => _country;
            set => SetProperty(ref _country, value);
        }

        protected override void SetActive()
        {
            base.SetActive();

            var userPreferences = new GeneralAccessUserPreferencesFacade();
            Region = userPreferences.Region;
            Country = userPreferences.Country;

            // An unset country name is filled with the preferred country; an existing one is only
            // re-announced to bindings.
            if (PatientCountryName == null)
            {
                PatientCountryName = userPreferences.Country;
            }
            else
            {
                OnPropertyChanged(nameof(PatientCountryName));
            }

            // Model changes made while inactive were not forwarded because the handler was
            // detached, so every model-backed property, and the sign-on check, is re-raised here.
            OnPropertyChanged(nameof(PatientCountryCode));
            OnPropertyChanged(nameof(PatientPhoneNumber));
            OnPropertyChanged(nameof(IsTrialPatient));
            OnPropertyChanged(nameof(TrialPeriodStartDate));
            OnPropertyChanged(nameof(ErrorMessage));
            OnPropertyChanged(nameof(IsPatientInviteAllowedForHimsaSso));

            // Start dates are pushed first so each item's end date is current before the item
            // matching Model.TrialPeriodLength is selected.
            UpdateStartDateOfAvailableTrialPeriods();
            UpdateTrialPeriodItem();

            _invitePatientCommand.FireCanExecuteChanged();
        }

        protected override void OnModelPropertyChanged(string propertyName)
        {
            base.OnModelPropertyChanged(propertyName);

            if (string.Equals(propertyName, nameof(ICloudInvitePatientModel.CountryCode), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(PatientCountryCode));
                // Editing the number or its country code clears any earlier validation error; the
                // clear is itself a write to Model.Error.
                ErrorMessage = null;
            }
            else if (string.Equals(propertyName, nameof(ICloudInvitePatientModel.CountryName), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(PatientCountryName));
            }
            else if (string.Equals(propertyName, nameof(ICloudInvitePatientModel.PhoneNumber), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(PatientPhoneNumber));
                ErrorMessage = null;
            }
            else if (string.Equals(propertyName, nameof(ICloudInvitePatientModel.IsTrialPatient), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(IsTrialPatient));
            }
            else if (string.Equals(propertyName, nameof(ICloudInvitePatientModel.TrialPeriodStartDate), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(TrialPeriodStartDate));
                // Each trial item computes its end date from this start, so every item receives
                // the new date.
                UpdateStartDateOfAvailableTrialPeriods();
            }
            else if (string.Equals(propertyName, nameof(ICloudInvitePatientModel.TrialPeriodLength), StringComparison.Ordinal))
            {
                UpdateTrialPeriodItem();
            }
            else if (string.Equals(propertyName, nameof(ICloudInvitePatientModel.Error), StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(ErrorMessage));
            }

            // Runs for every model property name, including names not listed above, since phone
            // and country govern whether inviting is allowed.
            _invitePatientCommand.FireCanExecuteChanged();
        }

        private bool CanExecuteInvitePatient(object parameter)
        {
            // Needs a non-blank phone number and country code plus the sign-on rule below; for
            // example, a phone number of only spaces keeps the button disabled.
            return !string.IsNullOrWhiteSpace(PatientPhoneNumber) && !string.IsNullOrWhiteSpace(PatientCountryCode) && IsPatientInviteAllowedForHimsaSso;
        }

        /// <summary>
        /// True when the current user holds no HimsaRefreshToken, or when the office system is
        /// NoahES. No change notification is tied to it, so it is re-raised only on activation.
        /// </summary>
        public bool IsPatientInviteAllowedForHimsaSso => _cloudAuthenticationService.CurrentUser.HimsaRefreshToken == null || OfficeSystemRoot.Instance.OfficeSystemName == OfficeSystemName.NoahES;

        private async Task ExecuteInvitePatient(object parameter)
        {
            try
            {
                // The finally block restores the cursor on every exit: invalid number, empty
                // token, success or exception.
                ApplicationCursorManager.SetCursor(CursorType.Wait);

                // Dashes are removed from the country code before the number is appended; a code
                // of 1-264 with number 5551234 gives 12645551234.
                var phoneNumberWithCountryCode = PatientCountryCode.Replace("-", "") + PatientPhoneNumber;
                if (!await ValidatePhoneNumberAsync(phoneNumberWithCountryCode))
                {
                    return;
                }

                string generatedToken = await GenerateRemoteProgrammingInviteTokenAsync();

                // A null or empty token ends the attempt quietly: no SMS is sent and the model is
                // not told.
                if (!string.IsNullOrEmpty(generatedToken))
                {
                    await SendTokenSmsAsync(phoneNumberWithCountryCode, generatedToken);
                    // The model is told of the invite even when SendTokenSmsAsync only logged a
                    // failed send.
                    Model.OnPatientInvited(generatedToken);
                }
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }
        }

        private async Task<bool> ValidatePhoneNumberAsync(string phoneNumberWithCountryCode)
        {
            var phoneInfo = await _tokenGenerationService.GetPhoneInfoAsync(phoneNumberWithCountryCode);

            // A null lookup result sets the invalid-number message and stops the invite.
            if (phoneInfo == null)
            {
                ErrorMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringCloudInvitePatientViewModelInvalidCellPhoneNumber);
                return false;
            }

            // Only a carrier type equal to mobile, ignoring case, passes; any other type gets the
            // not-mobile message.
            if (!string.Equals(phoneInfo.Carrier.Type, "mobile", StringComparison.OrdinalIgnoreCase))
            {
                ErrorMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringCloudInvitePatientViewModelNotMobilePhoneNumber);
                return false;
            }

            return true;
        }

        private async Task<string> GenerateRemoteProgrammingInviteTokenAsync()
        {
            // A trial period is sent only for trial patients, using the chosen item's length;
            // otherwise null is passed.
            var trialPeriod = IsTrialPatient
                ? new CloudPatientTrialPeriod
                {
                    StartDate = TrialPeriodStartDate,
                    LengthInDays = TrialPeriodItemViewModel.TrialPeriodLengthInDays
                }
                : null;

            // The token request takes the country code and number separately, unlike the SMS,
            // which gets the combined number without dashes.
            var generatedToken = await _tokenGenerationService.GenerateRemoteProgrammingInviteTokenAsync(PatientCountryCode, PatientPhoneNumber, trialPeriod).ConfigureAwait(false);
            return generatedToken;
        }

        private async Task SendTokenSmsAsync(string phoneNumberWithCountryCode, string generatedToken)
        {
            var inspireWebAddress = AppConfigSettings.GetInspireRedirectUrl("telehear.aspx");

            // A failed send is only logged at Info level; no error is shown and no exception is
            // thrown.
            if (!(await _tokenGenerationService.SendRemoteProgrammingTokenSmsAsync(TranslationContext.CurrentLocale, phoneNumberWithCountryCode, ManufacturerInfos.Instance.ProFitManufacturerInfo.ManufacturerName, generatedToken, inspireWebAddress).ConfigureAwait(false)).IsSuccessful())
            {
                BasicLogManager.GetLogger(this.GetType()).Info("SMS has not been sent.");
            }
        }

        private void UpdateStartDateOfAvailableTrialPeriods()
        {
            foreach (var trialPeriodItemViewModel in AvailableTrialPeriods)
            {
                trialPeriodItemViewModel.TrialPeriodStartDate = TrialPeriodStartDate;
            }
        }

        private void UpdateTrialPeriodItem()
        {
            // Selects the first item whose length equals the model's; with no match the result is
            // the default, null.
            TrialPeriodItemViewModel = AvailableTrialPeriods.FirstOrDefault(x => x.TrialPeriodLengthInDays == Model.TrialPeriodLength);
        }
    }
}
