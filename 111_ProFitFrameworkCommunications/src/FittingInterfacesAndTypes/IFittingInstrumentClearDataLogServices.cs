/*
 * Attempts to clear the data log, with a flag for enabling it, or to refresh it; both calls return
 * a bool.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IFittingInstrumentClearDataLogServices
{
    bool AttemptClearDataLog(bool enableDataLog);

    bool AttemptRefreshDataLog();
}
