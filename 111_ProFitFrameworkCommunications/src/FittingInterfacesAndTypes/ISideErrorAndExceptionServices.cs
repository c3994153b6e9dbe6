/*
 * Supplies a translated generic error message and handles exceptions. HandleExceptionIfNeeded also
 * takes a message and returns a bool.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface ISideErrorAndExceptionServices
{
    string TranslatedGenericCommunicationsErrorMessage { get; }

    #region Methods

    bool HandleExceptionIfNeeded(string errorMsg, Exception exception);

    void HandleException(Exception ex);

    #endregion
}
