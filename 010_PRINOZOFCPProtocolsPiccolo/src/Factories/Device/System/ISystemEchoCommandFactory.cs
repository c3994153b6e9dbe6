/*
 * Factory contract for a command built from any byte sequence, whose result comes back as a byte
 * array; it also carries IHasCommandCode and IHasCapabilityBit.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.EchoV1 instead.")]
    public interface ISystemEchoCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<byte[]> CreateCommand(IEnumerable<byte> data);
    }
}
