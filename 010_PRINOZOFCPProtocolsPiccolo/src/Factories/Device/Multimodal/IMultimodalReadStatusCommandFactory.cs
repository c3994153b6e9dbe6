/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * MultimodalStatusFlags. It also carries the command code and capability bit contracts.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.Multimodal;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal
{
    /// <summary>
    /// Referencing this interface raises a compiler warning that names the service call to use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetStatusV1 instead.")]
    public interface IMultimodalReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<MultimodalStatusFlags> CreateCommand();
    }
}
