/*
 * Declares an obsolete factory contract for a command that starts the indicator, taking an int
 * count as its only argument.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartIndicatorV1 instead.")]
    public interface IAudioStartIndicatorCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand( int count );
    }
}
