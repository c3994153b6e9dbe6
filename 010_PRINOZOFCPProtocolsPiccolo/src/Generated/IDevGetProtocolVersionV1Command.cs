/*
 * Declares reading the protocol version as a System.Version. The async call takes forceRead,
 * defaulting to false, and the factory takes nothing.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetProtocolVersionV1Command : IIsSupportedCommand
    {
        Task<Version> GetProtocolVersionAsync(bool forceRead = false);

        IPiccoloCommand<Version> CreateCommand();
    }
}
