/*
 * Backs the patient-invite form; each property stores its value through SetProperty and notifies
 * only when the value differs. Turning the trial on fills in today's date and the first allowed
 * length. Reset returns every field to its default, taking the country from the general user
 * preferences.
 */
using ProFit.Controls.General.WPF.PhoneControl;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces.Models;
using Zenrovio.Shared.Framework.MVVM;
using System.Runtime.CompilerServices;

namespace ProFit.RemoteProgramming.Models
{
    public class CloudInvitePatientModel : BaseCloudModel, ICloudInvitePatientModel
    {
        private string _countryCode;

        public string CountryCode
        {
            get { return _countryCode; }
            set { SetProperty(ref _countryCode, value); }
        }

        private string _countryName;

        public string CountryName
        {
            get { return _countryName; }
            set { SetProperty(ref _countryName, value); }
        }

        private string _phoneNumber;

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetProperty(ref _phoneNumber, value); }
        }

        private bool _isTrialPatient;

        public bool IsTrialPatient
        {
            get { return _isTrialPatient; }
            set
            {
                // Only a real change to true fills the trial defaults; setting true again, or
                // setting false, leaves the start date and length as they are.
                if (SetProperty(ref _isTrialPatient, value) && _isTrialPatient)
                {
                    TrialPeriodStartDate = DateTime.Today;
                    // FirstOrDefault gives 30, the first of the allowed lengths.
                    TrialPeriodLength = AvailableTrialPeriods.FirstOrDefault();
                }
            }
        }

        private DateTime _trialPeriodStartDate;

        public DateTime TrialPeriodStartDate
        {
            get { return _trialPeriodStartDate; }
            set { SetProperty(ref _trialPeriodStartDate, value); }
        }

        private int _trialPeriodLength;

        public int TrialPeriodLength
        {
            get { return _trialPeriodLength; }
            set { SetProperty(ref _trialPeriodLength, value); }
        }

        /// <summary>
        /// Allowed trial lengths in order; the first is the default for new and reset trials.
        /// </summary>
        public IReadOnlyCollection<int> AvailableTrialPeriods { get; } = new[] { 30, 45, 60, 90 };

        private string _error;

        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        public event EventHandler<PatientInvitedEventArgs> InvitePatientCommandExecuted;

        public void OnPatientInvited(string remoteProgrammingToken)
        {
            // Reports the invitation as Active, the same value as
            // CloudPatientInvitationStatus.Invited.
            InvitePatientCommandExecuted?.Invoke(this, new PatientInvitedEventArgs(remoteProgrammingToken, CloudPatientInvitationStatus.Active));
        }

        public void Reset()
        {
            CountryName = new GeneralAccessUserPreferencesFacade().Country;

            // Reads the country preference again and takes the phone code of the matching country.
            CountryCode = PhoneControl.GetMatchingCountryCode(new GeneralAccessUserPreferencesFacade().Country, null).PhoneCode;

            PhoneNumber = string.Empty;

            // Because the trial is set false first, its setter fills nothing; the start date and
            // the 30-day length below are then set directly.
            IsTrialPatient = false;

            TrialPeriodStartDate = DateTime.Today;

            TrialPeriodLength = AvailableTrialPeriods.FirstOrDefault();

            // Empty rather than null, so ordinal comparison counts a change from a null error and
            // notifies.
            Error = string.Empty;
        }
    }
}
