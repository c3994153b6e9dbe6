using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SrGetControlFlagsV1 command handler
    /// </summary>
    public interface ISrGetControlFlagsV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Safe Reminders Get Control Flags
        /// </summary>
        Task<ISrGetControlFlagsV1Response> GetControlFlagsAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISrGetControlFlagsV1Response> CreateCommand();
    }

    /// <summary>
    /// interface for the ISrGetControlFlagsV1Response
    /// </summary>
    public interface ISrGetControlFlagsV1Response
    {
        /// <summary>
        /// Inhibit Smart Reminders
        /// </summary>
        bool InhibitSmartReminders { get; }

        /// <summary>
        /// Force
        /// </summary>
        byte Force { get; }

        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
