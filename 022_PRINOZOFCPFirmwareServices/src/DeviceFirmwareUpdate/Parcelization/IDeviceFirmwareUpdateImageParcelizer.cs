using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    /// <summary>
    /// This class defines an object that is responsible for creating parcels
    /// for a specific device firmware update image implementation.
    /// </summary>
    public interface IDeviceFirmwareUpdateImageParcelizer : IHasParcelCount
    {
        /// <summary>
        /// Gets the next sequence number for the device firmware update content parcel.
        /// </summary>
        int NextSequenceNumber { get; }

        /// <summary>
        /// Gets a flag indicating whether the parcelizer has produced all of its parcel data.
        /// </summary>
        bool AllParcelsGenerated { get; }

        /// <summary>
        /// The content whose parcels are being produced right now.
        /// </summary>
        IContentParcelizer CurrentAsset { get; }

        /// <summary>
        /// This method will take the next sequence number as a value that
        /// was actually sent successfully to the device. Depending on the firmware update format it may change the
        /// next parcel that is produced.
        /// </summary>
        /// <param name="nextExpectedSequenceNumber">The sequence number of the parcel after the last parcel actually written to the device.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the wait.</param>
        /// <returns>A task that returns nothing awaiting an update to the sequence number.</returns>
         /// <exception cref="T:System.OperationCanceledException">The <paramref name="cancellationToken" /> was cancelled before the task completed.</exception>
        Task SetNextSequenceNumberAsync(int nextExpectedSequenceNumber, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the next parcel data for a device firmware update content.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the wait.</param>
        /// <returns>The next device firmware update parcel.</returns>
        /// <exception cref="T:System.OperationCanceledException">The <paramref name="cancellationToken" /> was cancelled before the task completed.</exception>
        Task<IDeviceFirmwareUpdateParcel> GetNextParcelAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}
