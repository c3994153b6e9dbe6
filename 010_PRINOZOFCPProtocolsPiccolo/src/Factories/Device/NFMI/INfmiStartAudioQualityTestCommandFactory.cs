/*
 * Declares how to get a Piccolo command built from a count of audio blocks. Its response is typed
 * as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioQualityTestV1 instead.")]
    public interface INfmiStartAudioQualityTestCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The contract does not bound the block count. Zero or negative values are left to the
        /// implementation.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(int numberOfAudioBlocks);
    }
}
