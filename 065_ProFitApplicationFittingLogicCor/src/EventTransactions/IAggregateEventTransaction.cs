/*
 * An event transaction that also raises an event when it is disposed.
 */
namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    public interface IAggregateEventTransaction :
        IEventTransaction
    {
        event EventHandler? Disposed;
    }
}
