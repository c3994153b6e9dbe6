/*
 * Builds complete DFU parcels, each made of a header (data length, parcel type, sequence number)
 * and its data. Data parcels wrap the caller's bytes together with a checksum of them. Most
 * control parcels get their payload from a PiccoloControlParcelDataFactory made in the
 * constructor, and CreateControlParcel joins that payload to a header. The two NVM difference
 * parcels instead serialize generated frame types and build their header and checksum inline. The
 * package format version and package id are read through from the inner factory, so the values
 * checked there are the ones every parcel uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels
{
    public class PiccoloDeviceFirmwareUpdateParcelFactory : IDeviceFirmwareUpdateParcelFactory
    {
        /// <summary>
        /// The source of most control payloads and of the package id and version; it is set in the
        /// constructor and never replaced.
        /// </summary>
        private readonly IDeviceFirmwareUpdateControlParcelDataFactory _controlParcelDataFactory;
        /// <summary>
        /// Any set bit in the top byte means the sequence number does not fit in 24 bits. Combining
        /// an int with a uint widens both to long, so a negative value such as -1 keeps its sign
        /// bits and is rejected too. For example, 0x00FFFFFF (16,777,215) passes and 0x01000000
        /// throws.
        /// </summary>
        private const uint ValidSequenceNumberMask = 0xFF_00_00_00;

        /// <inheritdoc />
        public Version PackageFormatVersion => _controlParcelDataFactory.PackageFormatVersion;

        /// <inheritdoc />
        public int PackageId => _controlParcelDataFactory.PackageId;

        public PiccoloDeviceFirmwareUpdateParcelFactory(Version packageFormatVersion, int packageId, int parameterScriptFileId)
        {
            // Argument checks for the version, package id and file id happen in the
            // PiccoloControlParcelDataFactory constructor.
            _controlParcelDataFactory = new PiccoloControlParcelDataFactory(packageFormatVersion, packageId, parameterScriptFileId);
        }

        /// <inheritdoc />
        public IDeviceFirmwareUpdateParcel CreateDataParcel(int sequenceNumber, IReadOnlyList<byte> data)
        {
            _ = data.ThrowIfNull(nameof(data));
            // The header declares the smallest allowed data length that can hold data.Count bytes;
            // this is computed before the sequence number check.
            ParcelDataByteLength parcelMaxDataLength = ParcelDataByteLengthExtensions.GetMinimumParcelDataLengthRequiredForPayload(data.Count);

            if ((sequenceNumber & ValidSequenceNumberMask) != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sequenceNumber),
                    $"Sequence number cannot occupy more than 24 bits, received {sequenceNumber}.");
            }

            // The checksum covers only the payload bytes and is truncated to 16 bits; it travels
            // with the data, not in the header.
            ushort crCheck = (ushort)ChecksumGenerator.Common.GenerateChecksum(data);
            DeviceFirmwareUpdateParcelHeader parcelHeader = new DeviceFirmwareUpdateParcelHeader(parcelMaxDataLength, DfuParcelTypes.DataParcel, sequenceNumber);
            DeviceFirmwareUpdateParcelData parcelData = new DeviceFirmwareUpdateParcelData(data, crCheck);

            return new DeviceFirmwareUpdateParcel(parcelHeader, parcelData);
        }

        /// <inheritdoc />
        public IDeviceFirmwareUpdateParcel CreateBeginApplicationPackageControlParcel(int sequenceNumber)
        {
            // The payload carries the version major and minor as single bytes, as checked when the
            // factory was built.
            IDeviceFirmwareUpdateControlParcelData controlParcelData = _controlParcelDataFactory.CreateBeginApplicationPackageControlParcelData();
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        /// <inheritdoc />
        public IDeviceFirmwareUpdateParcel CreateEndApplicationPackageControlParcel(int sequenceNumber, int packageChecksum)
        {
            IDeviceFirmwareUpdateControlParcelData controlParcelData = _controlParcelDataFactory.CreateEndDeviceFirmwareUpdateControlParcelData(packageChecksum);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        /// <inheritdoc />
        public IDeviceFirmwareUpdateParcel CreateMaxParcelDataLengthBookmarkControlParcel(int sequenceNumber, ParcelDataByteLength bookmarkFrameDataParcelMaxLength)
        {
            // The same sequence number goes into the header and into payload bytes 5 to 8.
            IDeviceFirmwareUpdateControlParcelData controlParcelData =
                _controlParcelDataFactory.CreateMaxDataLengthBookmarkControlParcelData(sequenceNumber, bookmarkFrameDataParcelMaxLength);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        /// <inheritdoc />
        public IDeviceFirmwareUpdateParcel CreateBeginAssetMemoryBlockControlParcel(
            int sequenceNumber,
            int dataLength,
            uint targetAddress,
            int targetMemorySpaceId,
            bool compressed = false)
        {
            // The optional compressed flag is passed through and ends up as 1 or 0 in the last
            // payload byte.
            IDeviceFirmwareUpdateControlParcelData controlParcelData =
                _controlParcelDataFactory.CreateBeginAssetMemoryBlockControlParcelData(dataLength, targetAddress, targetMemorySpaceId, compressed);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        /// <inheritdoc />
        public IDeviceFirmwareUpdateParcel CreateEndAssetMemoryBlockControlParcel(int sequenceNumber, int assetChecksum)
        {
            IDeviceFirmwareUpdateControlParcelData controlParcelData = _controlParcelDataFactory.CreateEndAssetMemoryBlockControlParcelData(assetChecksum);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateBeginNonvolatileMemoryBlockCopyControlParcel(
            int sequenceNumber,
            int bytesToCopy,
            uint targetAddress,
            int targetMemorySpaceId)
        {
            // The inner factory rejects a memory space id outside 0 to 255 before any parcel is
            // built.
            IDeviceFirmwareUpdateControlParcelData controlParcelData =
                _controlParcelDataFactory.CreateBeginNonvolatileMemoryBlockCopyControlParcelData(bytesToCopy, targetAddress, targetMemorySpaceId);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateEndNonvolatileMemoryBlockCopyControlParcel(int sequenceNumber, int nonVolatileMemoryBlockChecksum, uint sourceAddress)
        {
            IDeviceFirmwareUpdateControlParcelData controlParcelData =
                _controlParcelDataFactory.CreateEndNonvolatileMemoryBlockCopyControlParcelData(nonVolatileMemoryBlockChecksum, sourceAddress);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateBeginNonvolatileMemoryDifferenceControlParcel(int sequenceNumber, int bytesToCopy, uint sourceAddress, uint targetAddress, int targetMemorySpaceId)
        {
            // Both addresses are shifted right by 8 before serialization, so 0x00012300 is sent as
            // 0x123 and the lowest byte of each address is dropped.
            IReadOnlyList<byte> controlParcelData = AfsReadDfuPackageV1BeginNvmBlockDiffFrame.ToBytes(
                PackageId.ToMobileCompliantUInt(),
                bytesToCopy.ToMobileCompliantUInt(),
                targetAddress >> 8,
                sourceAddress >> 8,
                (DfuNvmBlockTargetIdsV1)targetMemorySpaceId,
                0,
                0);

            // The frame is cut to its first 16 bytes, and the checksum is taken over that same cut
            // so it matches the bytes sent. A shorter frame is sent as it is, and the header
            // declares Sixteen either way.
            const int MaximumControlParcelDataLength = 16;

            ushort parcelDataChecksum = (ushort)ChecksumGenerator.Common.GenerateChecksum(controlParcelData.Take(MaximumControlParcelDataLength));
            var parcelHeader = new DeviceFirmwareUpdateParcelHeader(
                ParcelDataByteLength.Sixteen,
                DfuParcelTypes.ControlParcel,
                sequenceNumber);
            IDeviceFirmwareUpdateParcelData parcelData = new DeviceFirmwareUpdateParcelData(
                controlParcelData.Take(MaximumControlParcelDataLength).AsReadOnlyList(),
                parcelDataChecksum);

            return new DeviceFirmwareUpdateParcel(parcelHeader, parcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateEndNonvolatileMemoryDifferenceControlParcel(int sequenceNumber, int nonVolatileMemoryBlockChecksum)
        {
            // Carries the package id and the block checksum; the header, the truncation to 16
            // bytes and the checksum follow the begin difference parcel.
            IReadOnlyList<byte> controlParcelData = AfsReadDfuPackageV1EndNvmBlockDiffFrame.ToBytes(
                PackageId.ToMobileCompliantUInt(),
                nonVolatileMemoryBlockChecksum.ToMobileCompliantUInt(),
                0);

            const int MaximumControlParcelDataLength = 16;
            ushort parcelDataChecksum = (ushort)ChecksumGenerator.Common.GenerateChecksum(controlParcelData.Take(MaximumControlParcelDataLength));
            var parcelHeader = new DeviceFirmwareUpdateParcelHeader(
                ParcelDataByteLength.Sixteen,
                DfuParcelTypes.ControlParcel,
                sequenceNumber);
            IDeviceFirmwareUpdateParcelData parcelData = new DeviceFirmwareUpdateParcelData(
                controlParcelData.Take(MaximumControlParcelDataLength).AsReadOnlyList(),
                parcelDataChecksum);

            return new DeviceFirmwareUpdateParcel(parcelHeader, parcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateBeginParameterScriptDataControlParcel(int sequenceNumber, int parameterScriptDataLength)
        {
            IDeviceFirmwareUpdateControlParcelData controlParcelData =
                _controlParcelDataFactory.CreateBeginParameterScriptDataControlParcelData(parameterScriptDataLength);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateEndParameterScriptDataControlParcel(int sequenceNumber, int parameterScriptDataChecksum)
        {
            IDeviceFirmwareUpdateControlParcelData controlParcelData =
                _controlParcelDataFactory.CreateEndParameterScriptDataControlParcelData(parameterScriptDataChecksum);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateBeginParameterScriptPackageControlParcel(int sequenceNumber)
        {
            IDeviceFirmwareUpdateControlParcelData controlParcelData = _controlParcelDataFactory.CreateBeginParameterScriptPackageControlParcelData();
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        public IDeviceFirmwareUpdateParcel CreateEndParameterScriptPackageControlParcel(int sequenceNumber, int scriptPackageChecksum)
        {
            IDeviceFirmwareUpdateControlParcelData controlParcelData =
                _controlParcelDataFactory.CreateEndParameterScriptPackageControlParcelData(scriptPackageChecksum);
            return CreateControlParcel(sequenceNumber, controlParcelData);
        }

        /// <summary>
        /// Every control parcel routed through here takes its header length from the inner
        /// factory's MaximumParcelDataByteLength, which is Sixteen for the Piccolo factory. The
        /// payload keeps the checksum the inner factory computed.
        /// </summary>
        private IDeviceFirmwareUpdateParcel CreateControlParcel(int sequenceNumber, IDeviceFirmwareUpdateControlParcelData controlParcelData)
        {
            return new DeviceFirmwareUpdateParcel(
                new DeviceFirmwareUpdateParcelHeader(_controlParcelDataFactory.MaximumParcelDataByteLength, DfuParcelTypes.ControlParcel, sequenceNumber),
                controlParcelData);
        }
    }
}
