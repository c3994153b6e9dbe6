/*
 * Factory contract for a command built from a delay given in milliseconds as a signed int,
 * yielding an INullResponse result.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.DelayV1 instead.")]
    public interface ISystemDelayCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(int delayInMilliseconds);
    }
}
