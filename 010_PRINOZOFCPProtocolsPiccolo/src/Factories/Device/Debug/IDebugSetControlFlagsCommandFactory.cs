/*
 * Declares an obsolete factory contract for a command built from a DebugControlFlags mask and a
 * setCommandFlagsToOne choice. It uses the same flags type that the get-flags command returns.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.SetControlFlagsV1 instead.")]
    public interface IDebugSetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand( bool               setCommandFlagsToOne
                                                    , DebugControlFlags controlFlags);
    }
}
