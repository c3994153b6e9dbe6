using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for ready DFU Package Control Parcel file. This command is implemented
    /// by only building off capabilities that the firmware supports.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadDfuPackageV1 instead.")]
    public interface IReadDfuPackageControlParcelsFileCommand :
        IHasCommandCode,
        IHasCapabilityBit
    {
        /// <summary>
        /// Reads the DFU package control parcels file. The file location should be opened at the start of
        /// the file before calling this method.
        /// The method returns a blob that the DFU command encapsulates for the number of control parcels. The
        /// size of a control parcel should be 44 bytes and overall response should be Number of control parcels
        /// times 44.
        /// </summary>
        /// <param name="numberOfControlParcelsToRead">The number of control parcels to read.</param>
        /// <returns>The raw data from the control parcels file.</returns>
        Task<byte[]> ReadDfuControlParcelsFileCommandAsync(int numberOfControlParcelsToRead);
    }
}
