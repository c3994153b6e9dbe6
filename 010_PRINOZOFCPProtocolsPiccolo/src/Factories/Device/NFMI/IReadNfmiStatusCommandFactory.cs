/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * NfmiStatus.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    /// <summary>
    /// Referencing this interface raises a compiler warning that names the replacement call.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetStatusV1 instead.")]
    public interface IReadNfmiStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<NfmiStatus> CreateCommand();
    }
}
