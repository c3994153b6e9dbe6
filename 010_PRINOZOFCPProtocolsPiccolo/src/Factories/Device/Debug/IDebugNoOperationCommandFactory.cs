/*
 * Declares an obsolete factory contract for an argument-free debug no-operation command typed
 * INullResponse.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.NoOpV1 instead.")]
    public interface IDebugNoOperationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
