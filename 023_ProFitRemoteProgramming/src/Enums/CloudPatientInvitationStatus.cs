namespace ProFit.RemoteProgramming.Enums
{
    /// <summary>
    /// Newly invited patients start as Active.
    /// </summary>
    public enum CloudPatientInvitationStatus
    {
        Active,
        Expired
    }
}
