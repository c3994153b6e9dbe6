/*
 * Declares how to get a Piccolo command that writes NfmiControlFlags and whose response is typed
 * as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetControlFlagsV1 instead.")]
    public interface INfmiSetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The boolean and the flags value travel together, and the implementation decides which
        /// bits change and how.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, NfmiControlFlags controlFlags);
    }
}
