using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysEchoV1 command handler
    /// </summary>
    public interface ISysEchoV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Echo
        /// </summary>
        Task<byte[]> EchoAsync(IReadOnlyList<byte> inputData);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<byte[]> CreateCommand(IReadOnlyList<byte> inputData);
    }
}
