/*
 * Contract for sending a package's parcels to the device and asking whether that transfer
 * finished; package id and format version are inherited.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    public interface IPackageParcelWriter : IHasPackageId, IHasPackageFormatVersion
    {
        /// <summary>
        /// By default it chains up to 16 parcels, does not restart, adds no delay between writes
        /// and uses a null configuration.
        /// </summary>
        Task TransferPackageAsync(bool useAsyncParcelWriteIfAvailable, CancellationToken cancellationToken, bool restartPackageTransfer = false, TimeSpan? delayBetweenWriteParcelCommands = null, int maximumCountOfParcelsToChain = 16,
                                  PackageParcelizationConfiguration packageConfiguration = null);

        Task<bool> ReadIsPackageTransferCompleteAsync();
    }
}
