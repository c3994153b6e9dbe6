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

        // 078: a successful sign-in under the remote-fitting start's name
        Succeeded = CloudUserLogInAttemptSuccessful,

        // 105 (cloud sign-in form): results its messages and popups name that the service does not give
        CzoneLoginNotAllowed = 20,
        InvalidPassword = 22,
        InvalidCustomerId,
        EulaHasExpired,
        HimsaEmailNotVerified,
        HimsaNoLinkedAccount,
        HasMultipleOwners,
        IsNotInCountry = 29,
        IsArchived,
        IsDisabledOrArchived,
        IsDisabled,

        // 105 (cloud sign-in form): credentials the cloud refuses, which the service gives as not authenticated
        EmailNotFound = CloudUserNotAuthenticated,
        InvalidLogin = CloudUserNotAuthenticated,
    }
}
