using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetStatusV1 command handler
    /// </summary>
    public interface ISysGetStatusV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Get Status
        /// </summary>
        Task<ISysGetStatusV1Response> GetStatusAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetStatusV1Response> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetStatusV1Response
    /// </summary>
    public interface ISysGetStatusV1Response
    {
        /// <summary>
        /// Ready
        /// </summary>
        bool Ready { get; }

        /// <summary>
        /// Shutdown
        /// </summary>
        bool Shutdown { get; }

        /// <summary>
        /// Factory mode or debug mode
        /// </summary>
        bool FactoryMode { get; }

        /// <summary>
        /// Low Power
        /// </summary>
        bool LowPower { get; }

        /// <summary>
        /// DFU mode.  For maintenance mode use system set control flags command
        /// </summary>
        bool DfuMode { get; }

        /// <summary>
        /// Run second application partition
        /// </summary>
        bool SecondPartition { get; }

        /// <summary>
        /// Authenticated
        /// </summary>
        bool Authenticated { get; }

        /// <summary>
        /// Using wired programmer
        /// </summary>
        bool WiredProgrammer { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
