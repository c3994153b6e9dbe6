/*
 * Writes a list of bytes at an offset without a file id and returns only completion. The command
 * form carries an INullResponse.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsWriteFileV1Command : IIsSupportedCommand
    {
        Task WriteFileAsync(uint offset, System.Collections.Generic.IReadOnlyList<byte> data);
        IPiccoloCommand<INullResponse> CreateCommand(uint offset, System.Collections.Generic.IReadOnlyList<byte> data);
    }
}
