using System.Collections.Generic;
using System.Threading;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    /// <summary>
    /// Writes the parcels of one parcelizer to the device as a stream.
    /// </summary>
    public interface IParcelStreamWriter
    {
        /// <summary>
        /// Executed to write parcels until all parcels are generated and written to the device,
        /// or cancellation has been requested.
        /// </summary>
        IAsyncEnumerable<(int parcelCountSinceLastResult, IReadOnlyCollection<DfuErrors> firmwareUpdateResults)> WriteParcelsAsync(
            IDeviceFirmwareUpdateImageParcelizer parcelizer,
            bool useAsyncParcelWriteCommandIfAvailable,
            CancellationToken cancellationToken = default(CancellationToken),
            int maximumCountOfParcelsToChain = 16,
            ICategorizedLogger parcelDataLogConsumer = null);
        
        /// <summary>
        /// When false, requests for asynchronous parcel writes cannot be honoured.
        /// </summary>
        bool AsyncParcelWritesSupported { get; }
    }
}
