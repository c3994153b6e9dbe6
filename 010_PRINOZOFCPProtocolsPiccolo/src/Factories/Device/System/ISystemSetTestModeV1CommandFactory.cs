/*
 * Factory contract for a command built from a SystemTestModeFlags value and an int
 * testModeResponsePayloadLength, yielding an INullResponse result.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetTestModeV1b instead.")]
    public interface ISystemSetTestModeV1CommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(SystemTestModeFlags flags, int testModeResponsePayloadLength);
    }
}
