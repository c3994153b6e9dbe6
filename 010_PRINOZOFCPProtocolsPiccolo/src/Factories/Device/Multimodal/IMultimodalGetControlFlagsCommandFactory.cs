/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * MultimodalControlFlags.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    /// <summary>
    /// Referencing this interface triggers a compiler warning that names the replacement call.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetControlFlagsV1 instead.")]
    public interface IMultimodalGetControlFlagsCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        IPiccoloCommand<MultimodalControlFlags> CreateCommand();
    }
}
