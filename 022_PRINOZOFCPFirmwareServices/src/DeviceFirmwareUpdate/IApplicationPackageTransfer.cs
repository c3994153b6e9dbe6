/*
 * Transfers the application package in parcels and reports whether that transfer is complete. The
 * transfer can restart the download, pause between parcel writes, use asynchronous parcel writes
 * when available, chain up to a given number of parcels (16 by default) and take custom
 * parcelization settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IApplicationPackageTransfer
    {
        Task<bool> ReadIsApplicationPackageTransferCompleteAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task TransferApplicationPackageAsync(
            CancellationToken cancellationToken = default(CancellationToken),
            bool restartDownload = false,
            TimeSpan? delayBetweenWriteParcelCommands = null,
            bool useAsyncParcelWriteIfAvailable = false,
            int maximumCountOfParcelsToChain = 16,
            PackageParcelizationConfiguration packageTransferSettings = null);
    }
}
