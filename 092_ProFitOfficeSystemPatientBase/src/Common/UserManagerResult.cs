
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The outcome of a user-management request.
    /// </summary>
    public enum UserManagerResult
    {
        Success,
        CouldNotConnect,
        ErrorSavingInformation,
        PasswordTooShort,
        OldPasswordIncorrect,
        UsernameNotAvailable,
        UsernameAlreadyInUse,
        UsernameDoesNotExist,
        UserAccountDeactivated,
        CouldNotDeactivateLastUser,
        CouldNotDemoteLastAdministrator,
        CouldNotRemoveAdministrator,
    }
}
