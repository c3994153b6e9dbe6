/*
 * Clears the BLE fault log at a given 32-bit unsigned offset; no data comes back.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalAfsClearBleFaultLogV1Command : IIsSupportedCommand
    {
        Task ClearBleFaultLogAsync(uint offset);

        IPiccoloCommand<INullResponse> CreateCommand(uint offset);
    }
}
