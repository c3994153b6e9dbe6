namespace ProFit.RemoteProgramming.Enums
{
    public enum CloudAuthenticationRefreshResult
    {
        RefreshSuccessful,
        CommunicationsError,
        RefreshTokenInvalid,
        PasswordExpired,
        InternetConnectionLost,

        // 023 (EnumExtensions): the refreshes that sign the user out (an expired password, a refresh
        // token the cloud no longer takes) leave the call not logged in
        NotLoggedIn = PasswordExpired,
        SubscriptionAlreadyInUse = RefreshTokenInvalid
    }
}
