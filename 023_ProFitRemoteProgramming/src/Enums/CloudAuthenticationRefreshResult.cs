namespace ProFit.RemoteProgramming.Enums
{
    public enum CloudAuthenticationRefreshResult
    {
        RefreshSuccessful,
        CommunicationsError,
        RefreshTokenInvalid,
        PasswordExpired,
        InternetConnectionLost,

        // 023 (EnumExtensions): appended, the next numbers after the highest declared
        NotLoggedIn,
        SubscriptionAlreadyInUse
    }
}
