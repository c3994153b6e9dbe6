/*
 * Declares a factory for a parameterless supervisor command that resets services. Its response
 * type is INullResponse, so it carries no payload.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Supervisor.ResetServicesV1 instead.")]
    public interface ISupervisorResetServicesCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
