/*
 * Factory contract for a command taking a boolean setCommandFlagsToOne and a SystemControlFlags
 * mask, the enum the get-control-flags contract returns; yields INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetControlFlagsV1b instead.")]
    public interface ISystemSetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, SystemControlFlags controlFlags);
    }
}
