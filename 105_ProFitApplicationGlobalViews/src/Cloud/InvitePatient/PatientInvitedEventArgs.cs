/*
 * Event data carrying a remote programming token and the patient's cloud invitation status, both
 * set once in the constructor and exposed as read-only properties.
 */
using System;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.Application.GlobalViews.Cloud.InvitePatient
{
    public class PatientInvitedEventArgs : EventArgs
    {
        public string RemoteProgrammingToken { get; }

        public CloudPatientInvitationStatus InvitationStatus { get; }

        public PatientInvitedEventArgs(
            string remoteProgrammingToken,
            CloudPatientInvitationStatus invitationStatus)
        {
            RemoteProgrammingToken = remoteProgrammingToken;
            InvitationStatus = invitationStatus;
        }
    }
}
