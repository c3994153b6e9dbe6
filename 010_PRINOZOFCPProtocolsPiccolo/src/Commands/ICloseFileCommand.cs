using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for close file.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CloseFileV1 instead.")]
    public interface ICloseFileCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Closes the currently open file.
        /// </summary>
        /// <returns>A task.</returns>
        Task CloseFileAsync();
    }
}
