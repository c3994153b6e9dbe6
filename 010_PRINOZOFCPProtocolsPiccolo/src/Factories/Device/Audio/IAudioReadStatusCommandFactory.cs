/*
 * Declares an obsolete factory contract for an argument-free command whose result is typed
 * AudioStatusFlags, from the Commands.Device.Audio namespace.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetStatusV1 instead.")]
    public interface IAudioReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<AudioStatusFlags> CreateCommand();
    }
}
