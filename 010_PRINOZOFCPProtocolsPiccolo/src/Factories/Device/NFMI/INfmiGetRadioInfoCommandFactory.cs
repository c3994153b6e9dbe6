/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * NfmiRadioInformation.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    /// <summary>
    /// Referencing this interface produces a compiler warning that names the replacement call.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRadioInfoV1 instead.")]
    public interface INfmiGetRadioInfoCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<NfmiRadioInformation> CreateCommand();
    }
}
