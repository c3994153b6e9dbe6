/*
 * Declares how to get a Piccolo command built from a direction flag and raw message bytes. Its
 * response is typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.InjectMessageV1 instead.")]
    public interface INfmiInjectMessageCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The contract does not check the length or content of the byte array. Any limits come
        /// from the implementation.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(bool toRadio, byte[] message);
    }
}
