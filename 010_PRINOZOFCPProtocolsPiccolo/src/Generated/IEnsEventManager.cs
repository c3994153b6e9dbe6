/*
 * Base of each single-event manager above: parameterless async subscribe and unsubscribe.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsEventManager
    {
        Task SubscribeAsync();
        Task UnsubscribeAsync();
    }
}
