/*
 * Declares an obsolete factory contract for an argument-free command whose result is typed
 * DebugStatusFlags.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.GetStatusV1 instead.")]
    public interface IDebugReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<DebugStatusFlags> CreateCommand();
    }
}
