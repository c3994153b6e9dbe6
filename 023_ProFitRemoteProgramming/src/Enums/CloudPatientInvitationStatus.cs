namespace ProFit.RemoteProgramming.Enums
{
    /// <summary>
    /// Newly invited patients start as Active.
    /// </summary>
    public enum CloudPatientInvitationStatus
    {
        Active,
        Expired,

        // 023 (CloudDataService): an invitation whose token is still valid, and one whose token has expired
        Invited = Active,
        NotInvited = Expired
    }
}
