/*
 * Declares an obsolete factory contract for a command built from an AudioControlFlags mask and a
 * setCommandFlagsToOne choice. Several bits, such as 0x0600, can travel in one call.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.SetControlFlagsV1 instead.")]
    public interface IAudioSetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(bool                setCommandFlagsToOne
                                                   , AudioControlFlags   controlFlags);
    }
}
