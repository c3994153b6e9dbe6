/*
 * Declares an obsolete factory contract for an argument-free command whose result is an
 * AudioControlFlags mask.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetControlFlagsV1 instead.")]
    public interface IAudioGetControlFlagsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<AudioControlFlags> CreateCommand();
    }
}
