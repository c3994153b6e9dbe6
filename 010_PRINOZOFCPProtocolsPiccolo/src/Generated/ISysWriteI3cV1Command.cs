/*
 * Declares an I3C register write with the same shape as the I2C write, except that the target
 * device is an I3cDeviceIdentifiers value rather than a raw byte address. Both forms report a
 * SysI3cReturnCodes value. The register address is a ushort, paired with the registerAddress16Bits
 * flag.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteI3cV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<SysI3cReturnCodes> WriteI3cAsync(
            bool registerAddress16Bits,
            I3cSubsystems subsystem,
            I3cDeviceIdentifiers device,
            ushort registerAddress,
            IReadOnlyList<byte> data);

        IPiccoloCommand<SysI3cReturnCodes> CreateCommand(
            bool registerAddress16Bits,
            I3cSubsystems subsystem,
            I3cDeviceIdentifiers device,
            ushort registerAddress,
            IReadOnlyList<byte> data);
    }
}
