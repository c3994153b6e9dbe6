using System;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Provides the argument for the <c>PatientInviteSent</c> event.
    /// </summary>
    public class PatientInvitedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the remote programming token generated for the invited patient.
        /// </summary>
        public string RemoteProgrammingToken { get; }

        /// <summary>
        /// Gets the patient invitation status.
        /// </summary>
        public CloudPatientInvitationStatus InvitationStatus { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PatientInvitedEventArgs"/> class.
        /// </summary>
        /// <param name="remoteProgrammingToken">The remote programming token.</param>
        /// <param name="invitationStatus">The invitation status.</param>
        public PatientInvitedEventArgs(string remoteProgrammingToken, CloudPatientInvitationStatus invitationStatus)
        {
            RemoteProgrammingToken = remoteProgrammingToken;
            InvitationStatus = invitationStatus;
        }
    }
}
