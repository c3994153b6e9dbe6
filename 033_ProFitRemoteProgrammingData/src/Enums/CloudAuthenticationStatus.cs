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
        // 028 (h042): the Firebase provider's names; a signed-in user is Ok whichever name set it
        Authenticated = Ok,
        Successful = Ok,
        NotAuthenticated = 3
    }
}
