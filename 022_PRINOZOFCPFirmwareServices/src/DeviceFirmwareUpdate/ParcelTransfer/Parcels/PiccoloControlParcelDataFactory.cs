/*
 * Builds the fixed-size payloads of DFU control parcels, each tagged with its DfuControlParcelsV1
 * type and given a checksum. Every public method starts from
 * CreateBlankControlParcelDataWithPackageId. That method puts the parcel type in byte 0 and the
 * package id, big-endian, in bytes 1 to 4. Each method then writes its own fields at fixed offsets
 * and hands the array to CreateControlParcelData. The package format version, package id and
 * parameter script file id are set once in the constructor and shared by every parcel the instance
 * builds. Begin and end methods come in pairs, and each end parcel carries a checksum in bytes 5
 * to 8.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels
{
    public class PiccoloControlParcelDataFactory : IDeviceFirmwareUpdateControlParcelDataFactory
    {
        /// <summary>
        /// Offsets shared by several parcel types. Bytes 5 to 8 hold a big-endian length, checksum
        /// or sequence number. Bytes 9 to 12 hold the version (bytes 9 and 10), a target or source
        /// address, or the bookmark length. Bytes 13 and 14 hold the script file id, byte 14 the
        /// memory space id and byte 15 the compressed flag.
        /// </summary>
        private const int BeginPackageVersionAndTargetAddressIndex = 9;
        private const int ChecksumOfPackageOrDataIndex = 5;
        private const int NvmAndScriptDataBlockLengthIndex = 5;
        private const int NvmTargetMemoryIdIndex = 14;
        private const int CompressedFlagIndex = 15;
        private const int ScriptFileIdIndex = 13;
        /// <summary>
        /// Only its low 16 bits are written, into bytes 13 and 14 of a begin-script payload, so the
        /// constructor limits it to the ushort range.
        /// </summary>
        private readonly int _parameterScriptAfsFileId;

        /// <inheritdoc/>
        public Version PackageFormatVersion { get; }

        /// <inheritdoc/>
        public int PackageId { get; }

        /// <summary>
        /// Sizes every payload this class builds; the fixed offsets reach byte 15, so the payload
        /// needs at least 16 bytes.
        /// </summary>
        public ParcelDataByteLength MaximumParcelDataByteLength => ParcelDataByteLength.Sixteen;

        public PiccoloControlParcelDataFactory(Version packageFormatVersion, int packageId, int parameterScriptFileId)
        {
            PackageFormatVersion = packageFormatVersion.ThrowIfNull(nameof(packageFormatVersion));
            // Major and minor are each sent as a single byte, so each must lie in 0 to 255; a null
            // version or an out-of-range value makes the constructor throw.
            _ = packageFormatVersion.Major.ThrowIfOutOfBounds(
                nameof(packageFormatVersion),
                lowerBound: byte.MinValue,
                upperBound: byte.MaxValue);
            _ = packageFormatVersion.Minor.ThrowIfOutOfBounds(
                nameof(packageFormatVersion),
                lowerBound: byte.MinValue,
                upperBound: byte.MaxValue);
            // A file id outside 0 to 65535 would lose bits when cut to two bytes, so it is
            // rejected here rather than at parcel creation.
            _parameterScriptAfsFileId = parameterScriptFileId.ThrowIfOutOfBounds(
                nameof(parameterScriptFileId),
                lowerBound: ushort.MinValue,
                upperBound: ushort.MaxValue);

            // Not range-checked, because all four of its bytes are written into bytes 1 to 4 of
            // every payload.
            PackageId = packageId;
        }

        /// <inheritdoc/>
        public IDeviceFirmwareUpdateControlParcelData CreateMaxDataLengthBookmarkControlParcelData(int sequenceNumber, ParcelDataByteLength bookmarkFrameMaxDataParcelLength)
        {
            // The bookmark reuses the checksum slot for the sequence number and the
            // version/address slot for the maximum data length, each as four big-endian bytes.
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1.Bookmark);
            Array.Copy(sequenceNumber.ToBigEndianBytes(),
                       sourceIndex: 0,
                       controlParcelData,
                       destinationIndex: ChecksumOfPackageOrDataIndex,
                       length: sizeof(int));
            // The enum goes out as its underlying numeric value, not as a length computed here.
            Array.Copy(((int)bookmarkFrameMaxDataParcelLength).ToBigEndianBytes(),
                       0,
                       controlParcelData,
                       destinationIndex: BeginPackageVersionAndTargetAddressIndex,
                       sizeof(int));
            return CreateControlParcelData(controlParcelData);
        }

        /// <inheritdoc/>
        public IDeviceFirmwareUpdateControlParcelData CreateBeginApplicationPackageControlParcelData()
        {
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1.BeginImagePackage);
            // Only two version bytes are sent, major in byte 9 and minor in byte 10; build and
            // revision are dropped, so 2.1.5 goes out as 02 01.
            controlParcelData[BeginPackageVersionAndTargetAddressIndex] = (byte)PackageFormatVersion.Major;
            controlParcelData[BeginPackageVersionAndTargetAddressIndex + 1] = (byte)PackageFormatVersion.Minor;
            return CreateControlParcelData(controlParcelData);
        }

        /// <inheritdoc/>
        public IDeviceFirmwareUpdateControlParcelData CreateEndDeviceFirmwareUpdateControlParcelData(int packageChecksum)
        {
            // The checksum lands in bytes 5 to 8; bytes 9 to 15 stay zero.
            return CreateChecksumContainingControlParcel(DfuControlParcelsV1.EndImagePackage, packageChecksum);
        }

        /// <inheritdoc/>
        public IDeviceFirmwareUpdateControlParcelData CreateBeginAssetMemoryBlockControlParcelData(
            int nonVolatileMemoryBlockLength,
            uint targetAddress,
            int targetMemorySpaceId,
            bool compressed = false)
        {
            // Writes the length to bytes 5 to 8, the target address to bytes 9 to 12, the memory
            // space id to byte 14 and 1 or 0 to byte 15; byte 13 stays zero.
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1.BeginNvmBlock);
            Array.Copy(nonVolatileMemoryBlockLength.ToBigEndianBytes(),
                       0,
                       controlParcelData,
                       destinationIndex: NvmAndScriptDataBlockLengthIndex,
                       sizeof(int));
            Array.Copy(targetAddress.ToBigEndianBytes(), 0, controlParcelData, destinationIndex: BeginPackageVersionAndTargetAddressIndex, sizeof(uint));
            controlParcelData[NvmTargetMemoryIdIndex] = (byte)targetMemorySpaceId;
            controlParcelData[CompressedFlagIndex] = (byte)(compressed ? 1 : 0);
            return CreateControlParcelData(controlParcelData);
        }

        /// <inheritdoc/>
        public IDeviceFirmwareUpdateControlParcelData CreateEndAssetMemoryBlockControlParcelData(int nonVolatileMemoryBlockChecksum)
        {
            return CreateChecksumContainingControlParcel(DfuControlParcelsV1.EndNvmBlock, nonVolatileMemoryBlockChecksum);
        }

        /// <inheritdoc/>
        public IDeviceFirmwareUpdateControlParcelData CreateBeginParameterScriptDataControlParcelData(int parameterScriptDataLength)
        {
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1.BeginScript);
            Array.Copy(parameterScriptDataLength.ToBigEndianBytes(),
                       sourceIndex: 0,
                       controlParcelData,
                       destinationIndex: NvmAndScriptDataBlockLengthIndex,
                       length: sizeof(int));
            // Takes the last two bytes of the four-byte big-endian id, which are its low 16 bits:
            // file id 0x1234 gives 00 00 12 34, and 12 34 lands in bytes 13 and 14.
            Array.Copy(_parameterScriptAfsFileId.ToBigEndianBytes(), 2, controlParcelData, ScriptFileIdIndex, sizeof(short));
            return CreateControlParcelData(controlParcelData);
        }

        /// <inheritdoc/>
        public IDeviceFirmwareUpdateControlParcelData CreateEndParameterScriptDataControlParcelData(int parameterScriptDataChecksum)
        {
            return CreateChecksumContainingControlParcel(DfuControlParcelsV1.EndScript, parameterScriptDataChecksum);
        }

        public IDeviceFirmwareUpdateControlParcelData CreateBeginNonvolatileMemoryBlockCopyControlParcelData(
            int bytesToCopy,
            uint targetAddress,
            int targetMemorySpaceId)
        {
            // Checked because the id is written to the single byte 14.
            _ = targetMemorySpaceId.ThrowIfOutOfBounds(nameof(targetMemorySpaceId), byte.MinValue, byte.MaxValue);
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1.BeginNvmBlockCopy);
            Array.Copy(
                bytesToCopy.ToBigEndianBytes(),
                0,
                controlParcelData,
                destinationIndex: NvmAndScriptDataBlockLengthIndex,
                sizeof(int));
            Array.Copy(
                targetAddress.ToBigEndianBytes(),
                0,
                controlParcelData,
                destinationIndex: BeginPackageVersionAndTargetAddressIndex,
                sizeof(uint));
            controlParcelData[NvmTargetMemoryIdIndex] = (byte)targetMemorySpaceId;

            return CreateControlParcelData(controlParcelData);
        }

        public IDeviceFirmwareUpdateControlParcelData CreateEndNonvolatileMemoryBlockCopyControlParcelData(int nonVolatileMemoryBlockChecksum, uint sourceAddress)
        {
            // Besides the checksum in bytes 5 to 8, this end parcel also carries the source
            // address in bytes 9 to 12.
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1.EndNvmBlockCopy);
            Array.Copy(
                nonVolatileMemoryBlockChecksum.ToBigEndianBytes(),
                0,
                controlParcelData,
                destinationIndex: NvmAndScriptDataBlockLengthIndex,
                sizeof(int));
            Array.Copy(
                sourceAddress.ToBigEndianBytes(),
                0,
                controlParcelData,
                destinationIndex: 9,
                sizeof(uint));
            return CreateControlParcelData(controlParcelData);
        }

        public IDeviceFirmwareUpdateControlParcelData CreateBeginParameterScriptPackageControlParcelData()
        {
            // Same version layout as the application package begin parcel; only the type in byte 0
            // differs.
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1.BeginScriptPackage);
            controlParcelData[BeginPackageVersionAndTargetAddressIndex] = (byte)PackageFormatVersion.Major;
            controlParcelData[BeginPackageVersionAndTargetAddressIndex + 1] = (byte)PackageFormatVersion.Minor;
            return CreateControlParcelData(controlParcelData);
        }

        public IDeviceFirmwareUpdateControlParcelData CreateEndParameterScriptPackageControlParcelData(int parameterScriptPackageChecksum)
        {
            return CreateChecksumContainingControlParcel(DfuControlParcelsV1.EndScriptPackage, parameterScriptPackageChecksum);
        }

        private IDeviceFirmwareUpdateControlParcelData CreateChecksumContainingControlParcel(DfuControlParcelsV1 controlParcelType, int checksum)
        {
            // Shared by all end parcels that carry only a checksum.
            byte[] controlParcelData = CreateBlankControlParcelDataWithPackageId(controlParcelType);
            Array.Copy(checksum.ToBigEndianBytes(), 0, controlParcelData, destinationIndex: ChecksumOfPackageOrDataIndex, sizeof(int));
            return CreateControlParcelData(controlParcelData);
        }

        private byte[] CreateBlankControlParcelDataWithPackageId(DfuControlParcelsV1 controlParcelType)
        {
            // Zero-filled, so any field a parcel type does not set is sent as zeros.
            byte[] controlParcelData = new byte[(int)MaximumParcelDataByteLength];
            controlParcelData[0] = (byte)controlParcelType;
            // The package id is written big-endian into bytes 1 to 4 of every control payload.
            Array.Copy(PackageId.ToBigEndianBytes(), 0, controlParcelData, destinationIndex: 1, sizeof(int));
            return controlParcelData;
        }

        private static IDeviceFirmwareUpdateControlParcelData CreateControlParcelData(byte[] parcelPayload)
        {
            // The checksum covers the whole payload, including type, package id and zero padding,
            // and is cut to 16 bits. The type is read back from byte 0, so it always matches the
            // payload. Array.AsReadOnly wraps the array without copying it, and this class keeps
            // no other reference to it.
            ushort checksum = (ushort)ChecksumGenerator.Common.GenerateChecksum(parcelPayload);
            return new DeviceFirmwareUpdateControlParcelData((DfuControlParcelsV1)parcelPayload[0], Array.AsReadOnly(parcelPayload), checksum);
        }
    }
}
