using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for read file attributes command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetFileAttributesV1 instead.")]
    public interface IReadFileAttributesCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets file attributes.
        /// </summary>
        /// <returns>Device file attributes.</returns>
        Task<DeviceFileAttributes> GetFileAttributesAsync();
    }
}
