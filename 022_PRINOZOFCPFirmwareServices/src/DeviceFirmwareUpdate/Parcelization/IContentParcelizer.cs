using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    /// <summary>
    /// This defines a parcelizer that knows how to create a collection of parcels
    /// that are required for a specific implement of a device firmware update content.
    /// </summary>
    public interface IContentParcelizer : IHasParcelCount
    {
        /// <summary>
        /// Numbers the returned parcels one after another starting at firstSequenceNumber.
        /// </summary>
        Task<IReadOnlyList<IDeviceFirmwareUpdateParcel>> GetAllParcelsForContentAsync(int firstSequenceNumber, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Name of the content, for logs and matching.
        /// </summary>
        string ContentIdentifier { get; }
        /// <summary>
        /// Tells whether the NVM data parcels hold plain, compressed or differential data.
        /// </summary>
        NvmParcelDataEncoding NvmDataParcelEncodingMode { get; }
    }
}
