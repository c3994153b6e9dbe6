/*
 * Declares reading the supported values of one queryable enumeration, chosen by
 * QueryableEnumerationDefinitionIds, as a set of integers, either directly or through a built
 * command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetEnumCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetEnumCapabilitiesAsync(QueryableEnumerationDefinitionIds enumDefId);

        IPiccoloCommand<ISet<int>> CreateCommand(QueryableEnumerationDefinitionIds enumDefId);
    }
}
