/*
 * Declares an obsolete factory contract for an argument-free command that stops an applet, with
 * result type INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopAppletV1 instead.")]
    public interface IAudioStopAppletCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
