/*
 * Contract whose two methods each return whether a given exception was handled.
 */
namespace ProFit.Framework.UnhandledExceptions;

public interface IExceptionHandler
{
    bool TryHandleException(Exception ex);
    bool TryHandleOfficeSystemException(Exception ex);
}
