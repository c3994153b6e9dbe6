/*
 * Subscribes or unsubscribes an event group with a byte bitmap, and the subscribe flag chooses
 * which; both entry points take identical arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsSubscribeV1Command : IIsSupportedCommand
    {
        Task SubscribeAsync(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap);

        IPiccoloCommand<INullResponse> CreateCommand(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap);
    }
}
