namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
    using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
    using System.Collections.Generic;

    
    /// <summary>
    /// Specialization of a bookmark-aware parcelizer that is made around a differential difference bit stream.
    /// </summary>
    public class DifferenceBitstreamParcelizer : BookmarkAwareVariableLengthApplicationPackageParcelizer
    {
        /// <summary>
        /// Limited to 24 bits by the constructor check below.
        /// </summary>
        private readonly uint _sourceAddress;

        /// <summary>
        /// Cotor
        /// </summary>
        /// <param name="dataBlockAsset">See <see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/> for details.</param>
        /// <param name="sourceAddress">
        /// In the range of 24-bits, from x000000 => x1000000 - 1, the source address of the start of this
        /// difference bit stream.
        /// </param>
        /// <param name="parcelFactory">See <see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/> for details.</param>
        /// <param name="preferredMaximumParcelDataLength"><see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/>
        /// </param>
        /// <param name="currentMaximumParcelLengthOfPackage">See <see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/> for details.</param>
        /// <param name="firstSequenceNumberOfParcelizer">See <see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/> for details.</param>
        /// <param name="nextExpectedSequenceNumberByDevice">See <see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/> for details.</param>
        /// <param name="deviceBookmarksUpToNextExpectedSequenceNumber">See <see cref="BookmarkAwareVariableLengthApplicationPackageParcelizer"/> for details.</param>
        /// <param name="differentialDfuBitStream">A array of bytes that contains the differential bit
        /// stream.</param>
        public DifferenceBitstreamParcelizer(
            INonvolatileMemoryDataBlockAsset dataBlockAsset,
            uint sourceAddress,
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            ParcelDataByteLength preferredMaximumParcelDataLength,
            ParcelDataByteLength currentMaximumParcelLengthOfPackage,
            int firstSequenceNumberOfParcelizer,
            int nextExpectedSequenceNumberByDevice,
            IReadOnlyDictionary<int, ParcelDataByteLength> deviceBookmarksUpToNextExpectedSequenceNumber,
            IReadOnlyList<byte> differentialDfuBitStream)
            : base(dataBlockAsset, parcelFactory, preferredMaximumParcelDataLength, currentMaximumParcelLengthOfPackage, firstSequenceNumberOfParcelizer, nextExpectedSequenceNumberByDevice, deviceBookmarksUpToNextExpectedSequenceNumber, differentialDfuBitStream, NvmParcelDataEncoding.Differential)
        {
            //note: dataBlockAsset was already tested; differentialDfuBitStream may be empty.
            this._sourceAddress = sourceAddress.ThrowIfGreaterThan(nameof(sourceAddress), 0xFFFFFFu);
        }

        /// <summary>
        /// Override of base that enforces differential encoding.
        /// </summary>
        /// <returns></returns>
        public override IDeviceFirmwareUpdateParcel StartDataControlParcel()
            => ParcelFactory.CreateBeginNonvolatileMemoryDifferenceControlParcel(
                this.FirstSequenceNumber,
                this.DataBlockAsset.LengthInBytes,
                this._sourceAddress,
                this.DataBlockAsset.TargetAddress,
                (int)this.DataBlockAsset.TargetMemoryId);

        /// <summary>
        /// Override of base that enforces differential encoding.
        /// </summary>
        /// <returns></returns>
        public override IDeviceFirmwareUpdateParcel EndDataControlParcel()
        {
            //subtract one to get the sequence number of the last parcel of this content
            return ParcelFactory.CreateEndNonvolatileMemoryDifferenceControlParcel(this.FirstSequenceNumber + TotalParcelCount - 1, DataParcelContentChecksum.Value);
        }
    }
}
