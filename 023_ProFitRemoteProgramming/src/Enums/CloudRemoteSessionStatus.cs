namespace ProFit.RemoteProgramming.Enums
{
    /// <summary>
    /// Declaration order follows the progression of a session from idle to active.
    /// </summary>
    public enum CloudRemoteSessionStatus
    {
        Inactive,
        Initiated,
        ConnectingToRemoteServer,
        WaitingForPatient,
        ConnectingToHearingAids,
        LoadingSession,
        Active,
        ForceClosed
    }
}
