/*
 * Declares an obsolete factory contract for an argument-free command that stops the indicator,
 * with result type INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopIndicatorV1 instead.")]
    public interface IAudioStopIndicatorCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
