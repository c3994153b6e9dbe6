/*
 * Declares an obsolete factory contract for a command that starts an applet by int id. Its single
 * byte argument limits that value to 0-255.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAppletV1 instead.")]
    public interface IAudioStartAppletCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(int appletId
                                                    ,byte appletArgument);
    }
}
