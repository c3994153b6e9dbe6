using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupGetServiceStatusV1 command handler
    /// </summary>
    public interface ISupGetServiceStatusV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Get Service Status
        /// </summary>
        Task<ISupGetServiceStatusV1Response> GetServiceStatusAsync(QueryableServiceIds serviceId);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISupGetServiceStatusV1Response> CreateCommand(QueryableServiceIds serviceId);
    }

    /// <summary>
    /// interface for the SupGetServiceStatusV1Response
    /// </summary>
    public interface ISupGetServiceStatusV1Response
    {
        /// <summary>
        /// Busy
        /// </summary>
        bool Busy { get; }

        /// <summary>
        /// Not Supported
        /// </summary>
        bool NotSupported { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
