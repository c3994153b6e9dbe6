/*
 * Reads file bytes. Here length comes before offset, the reverse of the exception trace read.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadFileV1Command : IIsSupportedCommand
    {
        Task<byte[]> ReadFileAsync(uint length, uint offset);
        IPiccoloCommand<byte[]> CreateCommand(uint length, uint offset);
    }
}
