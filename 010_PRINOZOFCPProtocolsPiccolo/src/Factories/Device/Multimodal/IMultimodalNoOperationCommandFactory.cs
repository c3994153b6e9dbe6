/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * INullResponse. Implementers also provide the capability bit and command code contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.NoOpV1 instead.")]
    public interface IMultimodalNoOperationCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
