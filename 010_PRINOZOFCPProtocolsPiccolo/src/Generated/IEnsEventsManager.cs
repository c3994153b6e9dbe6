/*
 * Groups the two ENS event managers, overflow and wakeup. Each bool of the Many methods selects
 * one of them and defaults to false, and the All methods cover both.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsEventsManager
    {
        Task SubscribeManyAsync( bool eventOverflow = false, bool wakeup = false );
        Task SubscribeAllAsync();
        Task UnsubscribeManyAsync( bool eventOverflow = false, bool wakeup = false );
        Task UnsubscribeAllAsync();

        IEnsEventOverflowEventManager EventOverflow { get; }
        IEnsWakeupEventManager Wakeup { get; }

    }
}
