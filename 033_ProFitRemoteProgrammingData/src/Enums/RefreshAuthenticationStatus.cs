namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Outcome of a token refresh.
    /// </summary>
    public enum RefreshAuthenticationStatus
    {
        OK,
        InvalidRefreshToken,
        PasswordExpired,
        CommunicationsError
    }
}
