/*
 * Declares reading which queryable enumeration definitions are supported, as a set of integers,
 * either awaited directly or through a built command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetQueryableEnumerationDefinitionsCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<ISet<int>> GetQueryableEnumerationDefinitionsCapabilitiesAsync();

        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
