using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysReadI3cV1 command handler
    /// </summary>
    public interface ISysReadI3cV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Read I3C
        /// </summary>
        Task<ISysReadI3cV1Response> ReadI3cAsync(bool registerAddress16Bits, I3cSubsystems subsystem, I3cDeviceIdentifiers device, ushort registerAddress, byte readLength);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysReadI3cV1Response> CreateCommand(bool registerAddress16Bits, I3cSubsystems subsystem, I3cDeviceIdentifiers device, ushort registerAddress, byte readLength);
    }

}
