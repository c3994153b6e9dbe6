/*
 * Holds the patient-invite form: phone country and number, trial settings with their allowed
 * lengths, and an error text. Reset restores the defaults, and OnPatientInvited raises
 * InvitePatientCommandExecuted with the token.
 */
using System.ComponentModel;

namespace ProFit.RemoteProgramming.Interfaces.Models
{
    public interface ICloudInvitePatientModel : IBaseCloudModel, INotifyPropertyChanged
    {
        string CountryCode { get; set; }
        string CountryName { get; set; }
        string PhoneNumber { get; set; }
        bool IsTrialPatient { get; set; }
        DateTime TrialPeriodStartDate { get; set; }
        int TrialPeriodLength { get; set; }
        IReadOnlyCollection<int> AvailableTrialPeriods { get; }
        string Error { get; set; }
        void Reset();

        event EventHandler<PatientInvitedEventArgs> InvitePatientCommandExecuted;

        void OnPatientInvited(string remoteProgrammingToken);
    }
}
