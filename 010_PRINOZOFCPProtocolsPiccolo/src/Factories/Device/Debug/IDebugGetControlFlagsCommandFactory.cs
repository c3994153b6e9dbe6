/*
 * Declares an obsolete factory contract for an argument-free command whose result is typed
 * DebugControlFlags, the same type the set-flags factory accepts.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetControlFlagsV1 instead.")]
    public interface IDebugGetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<DebugControlFlags> CreateCommand();
    }
}
