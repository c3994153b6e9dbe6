/*
 * Reads the subscriptions of one event group as a set of ints, either awaited directly or built as
 * a command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsGetSubscriptionsV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetSubscriptionsAsync(EnsEventGroupIds groupId);

        IPiccoloCommand<ISet<int>> CreateCommand(EnsEventGroupIds groupId);
    }
}
