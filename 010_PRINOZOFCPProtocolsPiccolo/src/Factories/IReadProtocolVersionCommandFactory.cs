/*
 * Declares a factory for a parameterless command that yields a System.Version, read back as the
 * protocol version spoken by the device.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetProtocolVersionV1 instead.")]
    public interface IReadProtocolVersionCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<Version> CreateCommand();
    }
}
