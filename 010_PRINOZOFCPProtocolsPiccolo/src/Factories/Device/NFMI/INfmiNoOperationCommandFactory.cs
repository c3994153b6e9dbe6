/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * INullResponse. Implementers also meet the command code and capability bit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.NoOpV1 instead.")]
    public interface INfmiNoOperationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
