/*
 * Declares an obsolete factory contract for an argument-free command that stops real-time data,
 * with result type INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopRealTimeDataV1 instead.")]
    public interface IAudioStopRealTimeDataCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
