/*
 * Declares reading the firmware version as a FirmwareVersion. The async call takes a forceRead
 * flag that defaults to false; CreateCommand takes no such flag.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetFirmwareVersionV1Command : IIsSupportedCommand
    {
        Task<FirmwareVersion> GetFirmwareVersionAsync(bool forceRead = false);

        IPiccoloCommand<FirmwareVersion> CreateCommand();
    }
}
