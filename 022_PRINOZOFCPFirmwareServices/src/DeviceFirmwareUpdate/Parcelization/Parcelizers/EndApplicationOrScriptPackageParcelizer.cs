namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
    using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Encapsulates the (currently) one and only parcel needed to end a package transmission. The caller provdes the implementation
    /// of that parcel to be used.
    /// </summary>
    public class EndApplicationOrScriptPackageParcelizer : IContentParcelizer
    {
        /// <summary>
        /// Read only when parcels are requested, so the checksum reflects all image data tracked up
        /// to then.
        /// </summary>
        private readonly ICrc32ChecksumTracker _imageChecksumTracker;
        private readonly IDeviceFirmwareUpdateParcelFactory _parcelFactory;
        private readonly bool _isApplicationPackage;

        /// <summary>
        /// Always returns <see cref="NvmParcelDataEncoding.None"/> as this never has data
        /// </summary>
        public NvmParcelDataEncoding NvmDataParcelEncodingMode => NvmParcelDataEncoding.None;

        /// <summary>
        /// Explicit construction.
        /// </summary>
        /// <param name="parcelFactory">Our parcel factory</param>
        /// <param name="imageChecksumTracker">
        /// Specifically the image checksum of the application package we were constructed with.
        /// </param>
        /// <param name="isApplicationPackage">If true, emit the Dfu end parcel;
        /// if false, the parameter script end parcel.</param>
        public EndApplicationOrScriptPackageParcelizer(IDeviceFirmwareUpdateParcelFactory parcelFactory, ICrc32ChecksumTracker imageChecksumTracker, bool isApplicationPackage)
        {
            this._parcelFactory = parcelFactory.ThrowIfNull(nameof(parcelFactory));
            this._imageChecksumTracker = imageChecksumTracker.ThrowIfNull(nameof(imageChecksumTracker));
            this._isApplicationPackage = isApplicationPackage;
        }

        /// <summary>
        /// See <see cref="IHasParcelCount.TotalParcelCount"/>
        /// </summary>
        public int TotalParcelCount => 1;

        /// <summary>
        /// See <see cref="IContentParcelizer.ContentIdentifier"/>
        /// </summary>
        public string ContentIdentifier => FormattableString.Invariant($"End {(_isApplicationPackage ? "application" : "script")} package parcel");
        
        /// <summary>
        /// See <see cref="IContentParcelizer.GetAllParcelsForContentAsync(int, CancellationToken)"/>
        /// </summary>
        public System.Threading.Tasks.Task<IReadOnlyList<IDeviceFirmwareUpdateParcel>> GetAllParcelsForContentAsync(
            int firstSequenceNumber,
            System.Threading.CancellationToken cancellationToken = default)
        {
            IDeviceFirmwareUpdateParcel parcelToSend = null;

            //Determine which parcel to send
            if (this._isApplicationPackage)
            {
                // Uses the caller's sequence number as given, since this content has exactly one
                // parcel.
                parcelToSend = this._parcelFactory.CreateEndApplicationPackageControlParcel(firstSequenceNumber, this._imageChecksumTracker.CurrentChecksum);
            }
            else
            {
                parcelToSend = this._parcelFactory.CreateEndParameterScriptPackageControlParcel(firstSequenceNumber, this._imageChecksumTracker.CurrentChecksum);
            }

            // A new single parcel is built on each call; nothing is cached.
            return System.Threading.Tasks.Task.FromResult(new[] { parcelToSend }.AsReadOnlyList());
        }

        public override string ToString()
            => $"{nameof(EndApplicationOrScriptPackageParcelizer)}  parcel count: {this.TotalParcelCount}, is application package: {this._isApplicationPackage}";
    }
}
