using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for the check file command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckFileV1 instead.")]
    public interface ICheckFileCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Reads the checksum of the file.
        /// </summary>
        /// <param name="byteOffset">
        /// The byte offset of the start position to read and verify the checksum of the
        /// file from.
        /// </param>
        /// <param name="length">The length within the file to read and check the checksum of.</param>
        /// <returns>
        /// A task with a result of the checksum as a 16-bit int, the checksum is the summation of all the
        /// bytes read within the block.
        /// </returns>
        Task<ushort> ReadChecksumAsync(int byteOffset, int length);
    }
}
