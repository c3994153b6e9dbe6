using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    /// <summary>
    /// Provides a convenient way to calculate a running CRC-32 checksum as data is accumulated.
    /// </summary>
    public interface ICrc32ChecksumTracker
    {
        /// <summary>
        /// Gets the instantaneous value of the checksum as of the most recent call to <see cref="PrependDataAndUpdateChecksum"/>
        /// or <see cref="AppendDataAndUpdateChecksum(System.Collections.Generic.IReadOnlyList{byte},int,int)"/>
        /// </summary>
        /// <value>
        /// The current checksum.
        /// </value>
        int CurrentChecksum { get; }

        /// <summary>
        /// Gets the length of the checksummed data in bytes.
        /// </summary>
        /// <value>
        /// The length of the checksummed data.
        /// </value>
        int ChecksummedDataLength { get; }

        /// <summary>
        /// Prepends the specified data to the accumulated checksum calculation.
        /// </summary>
        /// <param name="data">The data to prepend.</param>
        /// <returns>The checksum after incorporating the data.</returns>
        int PrependDataAndUpdateChecksum(IReadOnlyList<byte> data);

        /// <summary>
        /// Appends the specified data to the accumulated checksum calculation.
        /// </summary>
        /// <param name="data">The data to append.</param>
        /// <returns>The checksum after incorporating the data.</returns>
        int AppendDataAndUpdateChecksum(IReadOnlyCollection<byte> data);

        /// <summary>
        /// Appends the specified data to the accumulated checksum calculation.
        /// </summary>
        /// <param name="data">The data to append.</param>
        /// <param name="offset">The offset within «data» at which to begin incorporating data.</param>
        /// <param name="length">
        /// The number of bytes from «data» to incorporate, beginning from offset «offset».
        /// </param>
        /// <returns>The checksum after incorporating the data.</returns>
        int AppendDataAndUpdateChecksum(IReadOnlyList<byte> data, int offset, int length);

        /// <summary>
        /// Blends a previously-calculated checksum from another source by appending
        /// the prior checksum's value as the check bytes. This can be useful when
        /// processing the data in multiple passes; the "other" checksum isn't needed
        /// to be calculated concurrently with this one.
        /// </summary>
        /// <param name="otherChecksum">The data to be appended to the end of the current data.</param>
        /// <param name="otherDataLength">The intended length of the other data being checksummed.</param>
        /// <returns>
        /// The checksum after taking into account the checksum of the supplied data.
        /// </returns>
        int ConcatenateChecksums(int otherChecksum, int otherDataLength);

        /// <summary>
        /// Resets the checksum to its initial («empty») state, and discards internal accumulation data.
        /// </summary>
        void ResetChecksum();
    }
}
