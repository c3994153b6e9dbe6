/*
 * Declares a command that sets or clears forcing on one LocalUiObjectIds input, given by the bool
 * force. Neither the awaitable call nor the built command returns data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiForceInputV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task ForceInputAsync(
            LocalUiObjectIds objectId,
            bool force);

        IPiccoloCommand<INullResponse> CreateCommand(
            LocalUiObjectIds objectId,
            bool force);
    }
}
