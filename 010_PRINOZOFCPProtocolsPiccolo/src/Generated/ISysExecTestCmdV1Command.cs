using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysExecTestCmdV1 command handler
    /// </summary>
    public interface ISysExecTestCmdV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Execute test Command
        /// </summary>
        Task<byte[]> ExecTestCmdAsync(SystemTestIds testCmdId, IReadOnlyList<byte> data);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<byte[]> CreateCommand(SystemTestIds testCmdId, IReadOnlyList<byte> data);
    }
}
