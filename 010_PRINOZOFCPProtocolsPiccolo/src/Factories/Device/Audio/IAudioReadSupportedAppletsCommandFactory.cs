/*
 * Declares an obsolete factory contract for a command returning supported applets as an ISet<int>,
 * so each value appears at most once.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetAppletsV1 instead.")]
    public interface IAudioReadSupportedAppletsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
