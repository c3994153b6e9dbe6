namespace ProFit.RemoteProgramming.Enums
{
    public enum CloudAuthenticationRefreshResult
    {
        RefreshSuccessful,
        CommunicationsError,
        RefreshTokenInvalid,
        PasswordExpired,
        InternetConnectionLost
    }
}
