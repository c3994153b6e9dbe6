/*
 * Declares a prompt that asks whether to disable data logging and returns the answer as a bool.
 */
namespace ProFit.Application.FittingViews
{
    public interface IPromptForDataLoggingDisable
    {
        bool ShowPromptToDisableDataLogging();
    }
}
