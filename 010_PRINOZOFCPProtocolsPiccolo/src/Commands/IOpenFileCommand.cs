using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for open file.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.OpenFileV1 instead.")]
    public interface IOpenFileCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Open specific file in Aid.
        /// </summary>
        /// <param name="fileId">File Id.</param>
        /// <param name="fileType">File Type.</param>
        /// <param name="accessMode">Access Mode.</param>
        /// <returns>Whether the open operation was successful.</returns>
        Task OpenFileAsync(int fileId, FileType fileType, FileAccessMode accessMode);
    }
}
