/*
 * Tracks the remote programming token, whether the token held before the last set was null or
 * empty, and the invitation status.
 */
using ProFit.RemoteProgramming.Enums;
using System.ComponentModel;

namespace ProFit.RemoteProgramming.Interfaces.Models
{
    public interface ICloudPatientInvitationStatusModel : IBaseCloudModel, INotifyPropertyChanged
    {
        public bool LastRemoteProgrammingTokenWasNull { get; }

        string RemoteProgrammingToken { get; set; }

        CloudPatientInvitationStatus InvitationStatus { get; set; }
    }
}
