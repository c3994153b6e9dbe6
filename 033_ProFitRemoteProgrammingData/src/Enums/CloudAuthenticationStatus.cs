namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Outcome of an authentication check.
    /// </summary>
    public enum CloudAuthenticationStatus
    {
        Ok,
        Expired,
        Invalid
    }
}
