/*
 * Declares how to get a Piccolo command that writes MultimodalControlFlags and whose response is
 * typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.SetControlFlagsV1 instead.")]
    public interface IMultimodalSetControlFlagsCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        /// <summary>
        /// The boolean and the flags are passed together. Which bits change, and to what value, is
        /// left to the implementation.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, MultimodalControlFlags controlFlags);
    }
}
