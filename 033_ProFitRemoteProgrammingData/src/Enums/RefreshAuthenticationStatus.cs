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
        CommunicationsError,
        // 028, 023: the names their callers use for the declared outcomes
        Success = OK,
        RefreshTokenInvalid = InvalidRefreshToken,
        Expired = InvalidRefreshToken,
        LoginFailed = CommunicationsError
    }
}
