using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysReadI2cV1 command handler
    /// </summary>
    public interface ISysReadI2cV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Read I2C
        /// </summary>
        Task<ISysReadI2cV1Response> ReadI2cAsync(bool registerAddress16Bits, I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, byte readLength);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysReadI2cV1Response> CreateCommand(bool registerAddress16Bits, I2cSubsystems subsystem, byte deviceAddress, ushort registerAddress, byte readLength);
    }

}
