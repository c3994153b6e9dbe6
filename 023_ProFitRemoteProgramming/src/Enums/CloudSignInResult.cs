namespace ProFit.RemoteProgramming.Enums
{
    /// <summary>
    /// Ordinal values are sent as SSO status codes, so new members must be appended at the end.
    /// </summary>
    public enum CloudSignInResult
    {
        CloudUserNotAuthenticated,
        GettingAudiologistDetailsFailed,
        GettingAudiologistsForOrganizationFailed,
        UnexpectedError,
        CloudUserLogInAttemptSuccessful,
        EmailNotVerified,
        GettingAudiologistsFromGroupsCurrentUserHasAccessToFailed,
        TooManyLoginAttempts,
        PasswordExpired,
        NoRefreshToken,
        PasswordChangeRequired,
        AuthenticationTimeout,
        NoahMigrationInProgress,
        NoahMigrationInProgressAdmin,
        NoahMigrationCompleted,
        SignOnCancelled,
        UserNotConnectedToTelehear,
        HimsaSsoMissingTelehearPermissions,
        HimsaSsoAdminMissingTelehearPermissions,
        HimsaUserInAnotherOrg,
        
    }
}
