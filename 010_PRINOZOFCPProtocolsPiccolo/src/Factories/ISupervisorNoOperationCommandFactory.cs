/*
 * Declares a factory for a parameterless supervisor no-operation command whose response type is
 * INullResponse, so it carries no payload.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.NoOpV1 instead.")]
    public interface ISupervisorNoOperationCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
