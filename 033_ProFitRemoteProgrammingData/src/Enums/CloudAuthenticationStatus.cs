namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Outcome of an authentication check.
    /// </summary>
    public enum CloudAuthenticationStatus
    {
        Ok,
        Expired,
        Invalid,
        // 028: the names its user model uses for an authenticated user and one not yet signed in
        Authenticated = Ok,
        Successful = Ok,
        NotAuthenticated = 3
    }
}
