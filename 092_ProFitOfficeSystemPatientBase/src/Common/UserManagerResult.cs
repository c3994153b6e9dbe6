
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
        UserAccountDeactivated = 8,
        CouldNotDeactivateLastUser,
        CouldNotDemoteLastAdministrator,
        CouldNotRemoveAdministrator,

        // 015's names of the user manager's results: a user name taken, and a user name and
        // password that name no account (the procedure tells neither apart).
        UsernameAlreadyInUse = UsernameNotAvailable,
        UsernameDoesNotExist = OldPasswordIncorrect,
    }
}
