/*
 * Factory contract for a command taking a single boolean, enterShipMode, and yielding an
 * INullResponse result.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.PowerOffV1 instead.")]
    public interface ISystemPowerOffCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(bool enterShipMode);
    }
}
