/*
 * Holds the invitation status and the remote programming token, and remembers whether the token
 * held before each set was null or empty.
 */
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces.Models;
using Zenrovio.Shared.Framework.MVVM;
using System.Runtime.CompilerServices;

namespace ProFit.RemoteProgramming.Models
{
    public class CloudPatientInvitationStatusModel : BaseCloudModel, ICloudPatientInvitationStatusModel
    {
        private string _remoteProgrammingToken;

        public bool LastRemoteProgrammingTokenWasNull { get; private set; }

        public string RemoteProgrammingToken
        {
            get
            {
                return _remoteProgrammingToken;
            }
            set
            {
                // Reads the old token before storing the new one: from null, setting "abc" makes
                // the flag true, and setting "xyz" next makes it false. The flag updates and
                // notifies on every set, even when the token stays the same.
                LastRemoteProgrammingTokenWasNull = string.IsNullOrEmpty(_remoteProgrammingToken);
                OnPropertyChanged(nameof(LastRemoteProgrammingTokenWasNull));

                // Raises a change for RemoteProgrammingToken only when the new value differs
                // ordinally from the old one.
                SetProperty(ref _remoteProgrammingToken, value);
            }
        }

        private CloudPatientInvitationStatus _invitationStatus;

        public CloudPatientInvitationStatus InvitationStatus
        {
            get { return _invitationStatus; }
            set { SetProperty(ref _invitationStatus, value); }
        }
    }
}
