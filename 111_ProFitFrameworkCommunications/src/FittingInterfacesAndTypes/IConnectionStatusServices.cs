/*
 * Publishes events for instrument connection status changes and for changes in initial read
 * completion.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IConnectionStatusServices
{
    event InstrumentConnectionStatusChangedEventHandler InstrumentConnectionStatusChanged;

    event InitialReadCompleteChangedEventHandler InitialReadCompleteChanged;
}
