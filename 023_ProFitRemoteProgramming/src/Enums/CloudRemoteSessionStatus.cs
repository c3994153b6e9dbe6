/*
 * Names the steps of a remote session, from Inactive through connecting and loading to Active or
 * ForceClosed.
 */
namespace ProFit.RemoteProgramming.Enums
{
    public enum CloudRemoteSessionStatus
    {
        Inactive,
        Initiated,
        ConnectingToRemoteServer,
        WaitingForPatient,
        ConnectingToHearingAids,
        LoadingSession,
        Active,
        ForceClosed,
        // 042 Cloud/Program.cs, 105 GetStarted and RemoteCare: another version's names joined to the declared states
        Undefined = Inactive,
        StartRemoteSessionRequested = ConnectingToRemoteServer,
        ConnectedToServer = WaitingForPatient,
        ConnectedToHearingAids = ConnectingToHearingAids,
        /// <summary>
        /// Aliases share values: Undefined, NotInSession and Disabled all equal Inactive, so
        /// ToString cannot tell them apart.
        /// </summary>
        NotInSession = Inactive,
        Disabled = Inactive,
        Connected = Active,
    }
}
