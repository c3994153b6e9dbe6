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
        // 023/028 (h042): the names the cloud services and the Firebase provider use
        Success = OK,
        RefreshTokenInvalid = InvalidRefreshToken,
        Expired = 4,
        LoginFailed = 5
    }
}
