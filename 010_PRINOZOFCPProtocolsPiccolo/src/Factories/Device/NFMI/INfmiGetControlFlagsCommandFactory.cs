/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * NfmiControlFlags.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    /// <summary>
    /// Any use of this interface raises a compiler warning that names the service call to use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetControlFlagsV1 instead.")]
    public interface INfmiGetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<NfmiControlFlags> CreateCommand();
    }
}
