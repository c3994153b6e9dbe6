/*
 * Holds responses from a command batch, looked up by the command that produced them. A command may
 * lack a response, so HasCommandResponse or TryGetCommandResponse lets callers check first.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public interface IPiccoloExecutedCommandsResponses
    {
        int Count { get; }

        bool HasCommandResponse(IPiccoloCommand command);

        T GetCommandResponse<T>(IPiccoloCommand<T> command);

        bool TryGetCommandResponse<T>(IPiccoloCommand<T> command, out T commandResponse);

        OptionalResult<T> GetOptionalCommandResponse<T>(IPiccoloCommand<T> command);
    }
}
