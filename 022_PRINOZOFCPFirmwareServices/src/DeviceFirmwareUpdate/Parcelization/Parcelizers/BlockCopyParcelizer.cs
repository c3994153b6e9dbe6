using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    /// <summary>
    /// Provides DFU parcelization for a segment of a NVM (non volatile memory) based "incremental differential" package to be copied from one location in NVM memory to another location during DFU apply - as part of data defragmentation process.
    /// </summary>
    public class BlockCopyParcelizer : IContentParcelizer, IHasParcelCount
    {
        /// <summary>
        /// Emits exactly two control parcels, a begin and an end, that tell the device to copy an
        /// existing NVM block. No data parcels are involved.
        /// </summary>
        private readonly INonvolatileMemoryDataBlockAsset _dataBlockAsset;
        private readonly DfuImageSegmentControlParcelRecord _imageSegmentToParcelize;
        private readonly IDeviceFirmwareUpdateParcelFactory _parcelFactory;
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public NvmParcelDataEncoding NvmDataParcelEncodingMode => NvmParcelDataEncoding.None;

        /// <inheritdoc />
        public int TotalParcelCount => 2;

        /// <inheritdoc />
        public string ContentIdentifier => FormattableString.Invariant($"{TotalParcelCount} incremental DFU block copy parcels for {_dataBlockAsset.AssetPath}");

        /// <summary>
        /// Creates a new <see cref="BlockCopyParcelizer"/> which will parcelize the NVM (non volatile memory) appearing in <paramref name="dataBlockAsset"/> to be Read, compared against known bytes, then written to another known location.
        /// </summary>
        /// <param name="dataBlockAsset">Asset file reference of image - with metadata on how to use the image in the device.</param>
        /// <param name="imageSegmentsToParcelize">Segments to be parcelized.</param>
        /// <param name="parcelFactory">Factory used to serialize typed parcel objects.</param>
        /// <param name="logger">Logger instance used for logging.</param>
        public BlockCopyParcelizer(
            INonvolatileMemoryDataBlockAsset dataBlockAsset,
            DfuImageSegmentControlParcelRecord imageSegmentsToParcelize,
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            ICategorizedLogger logger = null)
        {
            _dataBlockAsset = dataBlockAsset.ThrowIfNull(nameof(dataBlockAsset));
            // The segment record is not null-checked here, but it is dereferenced when the parcels
            // are built.
            _imageSegmentToParcelize = imageSegmentsToParcelize;
            _parcelFactory = parcelFactory.ThrowIfNull(nameof(parcelFactory));
            _logger = logger ?? Logger.Common().BindCategory(nameof(BlockCopyParcelizer));
        }

        /// <inheritdoc />
        public Task<IReadOnlyList<IDeviceFirmwareUpdateParcel>> GetAllParcelsForContentAsync(int firstSequenceNumber, System.Threading.CancellationToken cancellationToken = default)
        {
            var parcels = new List<IDeviceFirmwareUpdateParcel>(TotalParcelCount);
            // The post-increment gives the begin parcel firstSequenceNumber and the end parcel
            // firstSequenceNumber + 1. The order of these two calls fixes that numbering.
            IDeviceFirmwareUpdateParcel beginParcel = _parcelFactory.CreateBeginNonvolatileMemoryBlockCopyControlParcel(
               firstSequenceNumber++,
               bytesToCopy: _imageSegmentToParcelize.NonvolatileBlockLength,
               targetAddress: _imageSegmentToParcelize.TargetAddress,
               targetMemorySpaceId: (int)_imageSegmentToParcelize.TargetMemoryId);

            // The end parcel carries the source address and the expected checksum of the block.
            // SourceAddress and DataBlockChecksum must have values, otherwise .Value throws.
            IDeviceFirmwareUpdateParcel endParcel = _parcelFactory.CreateEndNonvolatileMemoryBlockCopyControlParcel(
               firstSequenceNumber++,
               nonVolatileMemoryBlockChecksum: _imageSegmentToParcelize.DataBlockChecksum.Value,
               sourceAddress: _imageSegmentToParcelize.SourceAddress.Value);
            parcels.Add(beginParcel);
            parcels.Add(endParcel);

            return Task.FromResult(parcels.AsReadOnlyList());
        }

        /// <inheritdoc />
        public override string ToString() => $"{nameof(BlockCopyParcelizer)}  parcel count: {TotalParcelCount}, asset: {_dataBlockAsset?.AssetPath}, target location: {_imageSegmentToParcelize?.TargetAddress}::{_imageSegmentToParcelize?.TargetMemoryId}, source location: {_imageSegmentToParcelize?.SourceAddress}";
    }
}
