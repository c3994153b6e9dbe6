/*
 * Declares an obsolete factory contract for a tone command with frequency, level and two durations
 * in milliseconds.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartToneV1A instead.")]
    public interface IAudioStartToneCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand( int frequency
                                                    , int level
                                                    ,int toneDurationInMilliseconds = 0
                                                    , int silenceDureationInMilliseconds = 0 );
    }
}
