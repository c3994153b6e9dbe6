/*
 * Declares reading the inactive firmware version as a FirmwareVersion. Unlike the firmware version
 * command, neither member takes a forceRead flag.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetInactiveFirmwareVersionV1Command : IIsSupportedCommand
    {
        Task<FirmwareVersion> GetInactiveFirmwareVersionAsync();

        IPiccoloCommand<FirmwareVersion> CreateCommand();
    }
}
