using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for ReadApplicationFileSystemVersion.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetVersionV1 instead.")]
    public interface IReadApplicationFileSystemVersionCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets the file system version.
        /// </summary>
        /// <returns>The file system version.</returns>
        Task<System.Version> GetFileSystemVersionAsync();
    }
}
