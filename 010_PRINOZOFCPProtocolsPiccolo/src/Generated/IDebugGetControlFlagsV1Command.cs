/*
 * Declares reading the debug control flags as the inhibit/force response, either awaited directly
 * or through a built command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetControlFlagsV1Command : IIsSupportedCommand
    {
        Task<IDebugGetControlFlagsV1Response> GetControlFlagsAsync();

        IPiccoloCommand<IDebugGetControlFlagsV1Response> CreateCommand();
    }
}
