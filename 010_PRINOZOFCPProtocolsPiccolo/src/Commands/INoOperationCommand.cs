using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for no operation command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.NoOpV1 instead.")]
    public interface INoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Runs the no operation command.
        /// </summary>
        /// <returns>A task.</returns>
        Task RunNoOperationCommandAsync();
    }
}
