namespace ProFit.RemoteProgramming.Enums
{
    /// <summary>
    /// Newly invited patients start as Active.
    /// </summary>
    public enum CloudPatientInvitationStatus
    {
        Active,
        Expired,
        // 023 (h042): the data service's names (a token not yet expired is an active invitation)
        Invited = Active,
        NotInvited = Expired
    }
}
