using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SupGetInterfaceStatusV1 command handler
    /// </summary>
    public interface ISupGetInterfaceStatusV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Supervisor Get Interface Status
        /// </summary>
        Task<ISupGetInterfaceStatusV1Response> GetInterfaceStatusAsync(byte index);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISupGetInterfaceStatusV1Response> CreateCommand(byte index);
    }

    /// <summary>
    /// interface for the SupGetInterfaceStatusV1Response
    /// </summary>
    public interface ISupGetInterfaceStatusV1Response
    {
        /// <summary>
        /// Busy
        /// </summary>
        bool Busy { get; }

        /// <summary>
        /// AccessPoint
        /// </summary>
        AccessPoints AccessPoint { get; }

        /// <summary>
        /// DeviceId
        /// </summary>
        ConnectedDeviceIds DeviceId { get; }

        /// <summary>
        /// Reference Count
        /// </summary>
        byte RefCount { get; }

        /// <summary>
        /// Active Index
        /// </summary>
        byte ActiveIndex { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
