using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    /// <summary>
    /// Provides DFU parcelization for a segment of a NVM (non volatile memory) based applications package, "image" containing application firmware, non-volatile parameters etc.
    /// </summary>
    public class ApplicationPackageImageParcelizer : ContentParcelizer
    {
        /// <summary>
        /// Gets the source asset for NVM (non volatile memory) to be transmitted to a Zenrovio hearing device.
        /// </summary>
        protected INonvolatileMemoryDataBlockAsset DataBlockAsset { get; }

        /// <inheritdoc />
        public override string ContentIdentifier => FormattableString.Invariant($"{NonvolatileData?.Count ?? 0} bytes across {TotalParcelCount} DFU (mode: {NvmDataParcelEncodingMode}) parcels to transfer for {DataBlockAsset.AssetPath}");

        /// <summary>
        /// Creates a new <seealso cref="ApplicationPackageImageParcelizer"/> which will parcelize the specified NVM (non-volatile memory) image asset.
        /// </summary>
        /// <param name="dataBlockAsset">Asset file reference of image - with metadata on how to use the image in the device.</param>
        /// <param name="parcelFactory">Factory used to serialize typed parcel objects.</param>
        /// <param name="maxDataParcelPayloadLength">Maximum parcel size attainable with MTU length restriction and DFU block addressing restriction</param>
        /// <param name="firstSequenceNumber">First sequence number in parcels generated for this portion of a DFU package - the sequence number of the BrgnAppImgCtrl parcel if this image is the first part of an application package</param>
        /// <param name="nonvolatileData">Content of the dataBlockAsset to be parcelized - this can be set specifically during <seealso cref="ApplicationPackageImageParcelizer"/> construction allowing multiple <seealso cref="ApplicationPackageImageParcelizer"/> who have the same dataBlockAsset, but use different compression algorithms to produce the same control parcels for the data block.</param>
        /// <param name="nvmDataParcelEncodingMode">Determines whether NVM data is stored compressed - <see cref="EncodingMethod.DataLengthAndChecksum"/> will be used for all DFU DataParcel control parcels.</param>
        public ApplicationPackageImageParcelizer(
            INonvolatileMemoryDataBlockAsset dataBlockAsset,
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            ParcelDataByteLength maxDataParcelPayloadLength,
            int firstSequenceNumber,
            IReadOnlyList<byte> nonvolatileData,
            NvmParcelDataEncoding nvmDataParcelEncodingMode) 
            : base(parcelFactory, maxDataParcelPayloadLength, dataBlockAsset.NonvolatileDataChecksum, nonvolatileData, firstSequenceNumber, nvmDataParcelEncodingMode)
        {
            // The base constructor runs first and already dereferences dataBlockAsset for its
            // checksum. A null asset therefore fails there, before this check is reached.
            DataBlockAsset = dataBlockAsset.ThrowIfNull(nameof(dataBlockAsset));
        }

        /// <summary>
        /// Tries to get native NVM (non volatile memory) nonvolatile application image package data if present, converted to the correct encoding for DFU.
        /// </summary>
        /// <param name="dataBlockAsset">Data block asset to be encoded.</param>
        /// <param name="packageVersion">Target device capabilities.</param>
        /// <param name="compressionAlgorithm">Used compression algorithms. If NULL <see cref="NonvolatileMemoryBlockCompressionAlgorithm.Common"/> is used.</param>
        /// <param name="compressedBytesIfSupportedAndCheaper">Compressed data with corresponding to provided <paramref name="dataBlockAsset"/></param>
        /// <returns>True if data could be compressed by given algorithm.</returns>
        public static bool TryGetNonvolatileDataAndCompressIfSupportedAndSavesBytes(
            INonvolatileMemoryDataBlockAsset dataBlockAsset,
            IHasPackageFormatVersion packageVersion,
            INonvolatileMemoryBlockCompressionAlgorithm compressionAlgorithm,
            out IReadOnlyList<byte> compressedBytesIfSupportedAndCheaper)
        {
            // The out value stays null whenever the method returns false, and the caller then
            // sends the data uncompressed.
            compressedBytesIfSupportedAndCheaper = default;

            // Compression needs all three conditions: the asset requests it, the target package
            // format supports it, and the asset is non-empty.
            if (GetCanDataBeCompressed(dataBlockAsset, packageVersion))
            {
                if (compressionAlgorithm == null)
                {
                    compressionAlgorithm = NonvolatileMemoryBlockCompressionAlgorithm.Common;
                }
                var compressedData = compressionAlgorithm.CompressNonvolatileMemoryDataAsset(dataBlockAsset.NonvolatileDataBytes);

                // Compressed data is used only when it is strictly smaller. When the terminator
                // and escape overhead make it equal or larger, the raw bytes are kept.
                if (compressedData.Count < dataBlockAsset.NonvolatileDataBytes.Count)
                {
                    compressedBytesIfSupportedAndCheaper = compressedData;
                    return true;
                }
            }
            return false;
        }

        private static bool GetCanDataBeCompressed(INonvolatileMemoryDataBlockAsset dataBlockAsset, IHasPackageFormatVersion packageVersion)
        {
            // The conditions are evaluated left to right, so the package version is only queried
            // for assets that request compression.
            return dataBlockAsset.CompressDataPayloadIfSupported && packageVersion.GetAreCompressedApplicationPackageDataBlocksSupported() && dataBlockAsset.LengthInBytes > 0;
        }

        /// <inheritdoc />
        public override IDeviceFirmwareUpdateParcel StartDataControlParcel()
        {
            // The begin parcel always uses the block's first sequence number. The data parcels
            // follow it, and the end parcel takes the last number.
            return ParcelFactory.CreateBeginAssetMemoryBlockControlParcel(
               FirstSequenceNumber,
               dataLength: DataBlockAsset.LengthInBytes,   // Compression doesn't affect data length here due to NvmParcelDataEncoding.DataLengthAndChecksum
               targetAddress: DataBlockAsset.TargetAddress,
               targetMemorySpaceId: (int)DataBlockAsset.TargetMemoryId,
               compressed: (NvmDataParcelEncodingMode == NvmParcelDataEncoding.Compressed));
        }

        /// <inheritdoc />
        public override IDeviceFirmwareUpdateParcel EndDataControlParcel() => ParcelFactory.CreateEndAssetMemoryBlockControlParcel(
               FirstSequenceNumber + TotalParcelCount - 1,
               DataParcelContentChecksum.Value);

        /// <inheritdoc />
        public override string ToString() => $"{nameof(ApplicationPackageImageParcelizer)} sequence number: {FirstSequenceNumber}, parcel count: {TotalParcelCount}, asset: {DataBlockAsset?.AssetPath}, length: {DataBlockAsset?.LengthInBytes}, compress: {DataBlockAsset?.CompressDataPayloadIfSupported}, target location: {DataBlockAsset?.TargetAddress}::{DataBlockAsset?.TargetMemoryId}, incremental info: {DataBlockAsset?.IncrementalDfuAssetIdentifier}::{DataBlockAsset?.IncrementalDfuChecksum}";
    }
}
