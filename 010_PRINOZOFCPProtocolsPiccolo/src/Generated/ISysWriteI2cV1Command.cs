/*
 * Declares an I2C register write. Both the awaitable call and the built command report a
 * SysI2cReturnCodes value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteI2cV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The register address is always passed as a ushort, up to 0xFFFF, and
        /// registerAddress16Bits travels alongside it, so a caller working with a short register
        /// address still supplies a ushort. The device address is a raw byte.
        /// </summary>
        System.Threading.Tasks.Task<SysI2cReturnCodes> WriteI2cAsync(
            bool registerAddress16Bits,
            I2cSubsystems subsystem,
            byte deviceAddress,
            ushort registerAddress,
            IReadOnlyList<byte> data);

        IPiccoloCommand<SysI2cReturnCodes> CreateCommand(
            bool registerAddress16Bits,
            I2cSubsystems subsystem,
            byte deviceAddress,
            ushort registerAddress,
            IReadOnlyList<byte> data);
    }
}
