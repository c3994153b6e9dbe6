/*
 * Describes one image segment to be written into nonvolatile memory during a DFU: its package,
 * target memory and address, length, optional source address and checksums, copy mode, compression
 * and position in the control parcel log. The static factories fix the flag and null combinations
 * for each way a segment is learned, either from an image segment log record or from begin control
 * parcels with or without their end parcel. Values are set once and are read-only. Equality and
 * hashing cover all twelve properties, so records compare field by field.
 */
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog
{
    /// <summary>
    /// Equals and GetHashCode below each cover the same twelve properties; a new property has to be
    /// added to both, or equal instances could hash apart.
    /// </summary>
    public class DfuImageSegmentControlParcelRecord : IHasPackageId, IEquatable<DfuImageSegmentControlParcelRecord>
    {
        /// <summary>
        /// Stores every argument unchanged with no validation, so any flag and null combination is
        /// accepted here and the factories are where consistent combinations are chosen. Two
        /// parameters map to differently named properties: wasWrittenToControlParcelLogFile fills
        /// IsThisRecordInTheControlParcelLogFile, and assetDataBlockChecksum fills
        /// DataBlockChecksum.
        /// </summary>
        public DfuImageSegmentControlParcelRecord(
            int packageId, 
            MemoryTargetIdsV1 targetMemoryId, 
            uint targetAddress, 
            int nonvolatileBlockLength,
            uint? sourceAddress,
            int? assetDataBlockChecksum,
            int? incrementalDfuChecksum,
            bool wasWrittenToControlParcelLogFile,
            bool isIncompleteBeginEndControlParcelPair,
            ControlParcelNvmCopyMode copyMode,
            bool usesRunLengthCompression,
            int? parcelLogFileImageSegmentIndex)
        {
            PackageId = packageId;
            TargetMemoryId = targetMemoryId;
            TargetAddress = targetAddress;
            SourceAddress = sourceAddress;
            DataBlockChecksum = assetDataBlockChecksum;
            IncrementalDfuChecksum = incrementalDfuChecksum;
            NonvolatileBlockLength = nonvolatileBlockLength;
            IsThisRecordInTheControlParcelLogFile = wasWrittenToControlParcelLogFile;
            IsIncompleteBeginEndControlParcelPair = isIncompleteBeginEndControlParcelPair;
            CopyMode = copyMode;
            UsesRunLengthCompression = usesRunLengthCompression;
            ParcelLogFileImageSegmentIndex = parcelLogFileImageSegmentIndex;
        }
     

        /// <summary>
        /// Builds a complete record that is not present in the control parcel log. Both log flags
        /// are false, and it has no run-length compression and no log index. The source address and
        /// data checksum are always set, and the copy mode is Incremental when the caller omits it.
        /// </summary>
        public static DfuImageSegmentControlParcelRecord CreateFromImageSegmentLogFileRecord(
            int packageId,
            MemoryTargetIdsV1 memoryTarget,
            uint targetAddress, 
            int nonvolatileBlockLength,
            uint sourceAddress, 
            int assetDataBlockChecksum, 
            int? incrementalChecksum,
            ControlParcelNvmCopyMode copyMode = ControlParcelNvmCopyMode.Incremental)
        {
            return new DfuImageSegmentControlParcelRecord(
                packageId,
                memoryTarget,
                targetAddress,
                nonvolatileBlockLength: nonvolatileBlockLength,
                sourceAddress,
                assetDataBlockChecksum,
                incrementalChecksum,
                wasWrittenToControlParcelLogFile: false,
                isIncompleteBeginEndControlParcelPair: false,
                copyMode,
                usesRunLengthCompression: false,
                parcelLogFileImageSegmentIndex: null);
        }
        
        /// <summary>
        /// A begin block copy parcel whose end parcel was not found. It is marked as in the log and
        /// incomplete, uses Incremental mode, and leaves the source address and both checksums
        /// null.
        /// </summary>
        public static DfuImageSegmentControlParcelRecord CreateFromUnpairedBeginNvmBlockCopyControlParcel(
            int packageId,
            MemoryTargetIdsV1 targetMemoryId,
            uint targetAddress,
            int nonvolatileBlockLength,
            int? parcelLogFileImageSegmentIndex)
        {
            return new(
                packageId,
                targetMemoryId,
                targetAddress,
                nonvolatileBlockLength,
                sourceAddress: null,
                assetDataBlockChecksum: null,
                incrementalDfuChecksum: null,
                wasWrittenToControlParcelLogFile: true,
                isIncompleteBeginEndControlParcelPair: true,
                ControlParcelNvmCopyMode.Incremental,
                usesRunLengthCompression: false,
                parcelLogFileImageSegmentIndex: parcelLogFileImageSegmentIndex);
        }
        
        /// <summary>
        /// Differential counterpart of the unpaired copy factory. It has the same in-log and
        /// incomplete flags and null checksums, but it keeps the source address and sets the mode
        /// to Differential.
        /// </summary>
        public static DfuImageSegmentControlParcelRecord CreateFromUnpairedBeginNvmBlockDiffControlParcel(
            int packageId,
            MemoryTargetIdsV1 targetMemoryId,
            uint targetAddress,
            int nonvolatileBlockLength,
            uint sourceAddress,
            int? parcelLogFileImageSegmentIndex)
        {
            return new(
                packageId,
                targetMemoryId,
                targetAddress,
                nonvolatileBlockLength,
                sourceAddress,
                assetDataBlockChecksum: null,
                incrementalDfuChecksum: null,
                wasWrittenToControlParcelLogFile: true,
                isIncompleteBeginEndControlParcelPair: true,
                ControlParcelNvmCopyMode.Differential,
                usesRunLengthCompression: false,
                parcelLogFileImageSegmentIndex: parcelLogFileImageSegmentIndex);
        }
        
        public static DfuImageSegmentControlParcelRecord CreateFromBeginEndNvmBlockDiffOrCopyControlParcelPair(
            int packageId, 
            MemoryTargetIdsV1 targetMemoryId, 
            uint targetAddress,
            int nonvolatileBlockLength, 
            uint sourceAddress, 
            int nvmDataBlockChecksum, 
            ControlParcelNvmCopyMode copyMode,
            int? parcelLogFileImageSegmentIndex)
        {
            // Any mode other than these two is rejected, including None or an undefined enum
            // value, so a completed pair is always Incremental or Differential. For example,
            // passing None throws ArgumentOutOfRangeException naming copyMode.
            if (copyMode is not ControlParcelNvmCopyMode.Differential and not ControlParcelNvmCopyMode.Incremental)
            {
                throw new ArgumentOutOfRangeException(nameof(copyMode),
                    $"This DfuImageSegmentControlParcelRecord static factory method should only be used with a copy mode " +
                    $"of {nameof(ControlParcelNvmCopyMode.Incremental)} or {nameof(ControlParcelNvmCopyMode.Differential)}.");
            }

            // A matched begin/end pair is complete: the incomplete flag is false and the data
            // checksum is set, while the incremental checksum stays null.
            return new(
                packageId,
                targetMemoryId,
                targetAddress,
                nonvolatileBlockLength,
                sourceAddress,
                nvmDataBlockChecksum,
                incrementalDfuChecksum: null,
                wasWrittenToControlParcelLogFile: true,
                isIncompleteBeginEndControlParcelPair: false,
                copyMode,
                usesRunLengthCompression: false,
                parcelLogFileImageSegmentIndex);
        }


        /// <summary>
        /// NVM data segments have no source region, so the source address is null and the mode is
        /// None. The record is incomplete exactly when no matching end parcel was logged; for
        /// example, wasMatchingEndNvmBlockParcelInLogFile false gives
        /// IsIncompleteBeginEndControlParcelPair true. The checksum is stored as given either way.
        /// </summary>
        public static DfuImageSegmentControlParcelRecord CreateFromBeginAndOptionalEndNvmDataControlParcels(
            int packageId,
            MemoryTargetIdsV1 targetMemoryId,
            uint targetAddress,
            int nonvolatileBlockLength,
            bool usesRunLengthCompression,
            bool wasMatchingEndNvmBlockParcelInLogFile,
            int? dataBlockChecksum,
            int ? parcelLogFileImageSegmentIndex)
        {
            return new(
                packageId,
                targetMemoryId,
                targetAddress,
                nonvolatileBlockLength,
                sourceAddress: null,
                dataBlockChecksum,
                incrementalDfuChecksum: null,
                wasWrittenToControlParcelLogFile: true,
                isIncompleteBeginEndControlParcelPair: !wasMatchingEndNvmBlockParcelInLogFile,
                ControlParcelNvmCopyMode.None,
                usesRunLengthCompression,
                parcelLogFileImageSegmentIndex);
        }

        public static DfuImageSegmentControlParcelRecord CreateFromUnpairedBeginNvmDataControlParcel(
            int packageId,
            MemoryTargetIdsV1 targetMemoryId,
            uint targetAddress,
            int nonvolatileBlockLength,
            bool usesRunLengthCompression,
            int? parcelLogFileImageSegmentIndex)
        {
            // Routes through the begin/optional-end factory with no end parcel and a null
            // checksum, so an unpaired NVM data record is always incomplete and has no checksum.
            return CreateFromBeginAndOptionalEndNvmDataControlParcels(
                packageId,
                targetMemoryId,
                targetAddress,
                nonvolatileBlockLength,
                usesRunLengthCompression,
                wasMatchingEndNvmBlockParcelInLogFile: false,
                dataBlockChecksum: null,
                parcelLogFileImageSegmentIndex: parcelLogFileImageSegmentIndex);
        }
        
        /// <summary>
        /// The factories set None for NVM data segments and Incremental or Differential for block
        /// copy and diff segments.
        /// </summary>
        public ControlParcelNvmCopyMode CopyMode { get; }
        public bool IsThisRecordInTheControlParcelLogFile { get; }
        public bool IsIncompleteBeginEndControlParcelPair { get; }
        public int NonvolatileBlockLength { get; }
        public int PackageId { get; }
        public MemoryTargetIdsV1 TargetMemoryId { get; }
        public uint TargetAddress { get; }
        /// <summary>
        /// Null for NVM data segments and unpaired block copy segments; the other factories set it.
        /// </summary>
        public uint? SourceAddress { get; }
        public int? DataBlockChecksum { get; }
        public int? IncrementalDfuChecksum { get; }
        public bool UsesRunLengthCompression { get; }
        /// <summary>
        /// Null for records built from image segment log records, which are not part of the control
        /// parcel log.
        /// </summary>
        public int? ParcelLogFileImageSegmentIndex { get; }

        public override bool Equals(object? obj)
        {
            // The empty property pattern matches only a non-null
            // DfuImageSegmentControlParcelRecord, so null and other types return false.
            if (obj is DfuImageSegmentControlParcelRecord { } rec)
            {
                return Equals(rec);
            }

            return false;
        }

        public bool Equals(DfuImageSegmentControlParcelRecord? other)
        {
            // Nullable properties use lifted equality: two nulls are equal, while null and any
            // value, including 0, are not.
            return other is not null
                   && NonvolatileBlockLength == other.NonvolatileBlockLength
                   && PackageId == other.PackageId
                   && TargetMemoryId == other.TargetMemoryId
                   && TargetAddress == other.TargetAddress
                   && SourceAddress == other.SourceAddress
                   && DataBlockChecksum == other.DataBlockChecksum
                   && IncrementalDfuChecksum == other.IncrementalDfuChecksum
                   && IsThisRecordInTheControlParcelLogFile == other.IsThisRecordInTheControlParcelLogFile
                   && IsIncompleteBeginEndControlParcelPair == other.IsIncompleteBeginEndControlParcelPair
                   && UsesRunLengthCompression == other.UsesRunLengthCompression
                   && CopyMode == other.CopyMode
                   && ParcelLogFileImageSegmentIndex == other.ParcelLogFileImageSegmentIndex;
        }

        public override string ToString()
        {
            // The two log flags are left out of this text, so two records that print the same can
            // still be unequal; a null value prints nothing after its label.
            return $"ID: {PackageId}, " +
                   $"Memory Type: {TargetMemoryId}, " +
                   $"Source: {SourceAddress}, " +
                   $"Target: {TargetAddress}, " +
                   $"Length: {NonvolatileBlockLength}, " +
                   $"Data CRC32: {DataBlockChecksum}, " +
                   $"Incremental Hash: {IncrementalDfuChecksum}, " +
                   $"Run-length Compression: {UsesRunLengthCompression}, " +
                   $"Mode: {CopyMode}, " +
                   $"Index: {ParcelLogFileImageSegmentIndex}";
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by a fixed constant and adds the next
            // property's hash. The multiplication wraps in the default unchecked context instead
            // of throwing, and the order of the steps changes the result.
            int hashCode = 146625114;
            hashCode = hashCode * -1521134295 + NonvolatileBlockLength.GetHashCode();
            hashCode = hashCode * -1521134295 + PackageId.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetMemoryId.GetHashCode();
            hashCode = hashCode * -1521134295 + TargetAddress.GetHashCode();
            // A null nullable hashes to 0, the same as a value of 0. So a null SourceAddress and a
            // SourceAddress of 0 give equal hashes, though Equals tells them apart; only equal
            // records must hash alike.
            hashCode = hashCode * -1521134295 + SourceAddress.GetHashCode();
            hashCode = hashCode * -1521134295 + DataBlockChecksum.GetHashCode();
            hashCode = hashCode * -1521134295 + IncrementalDfuChecksum.GetHashCode();
            hashCode = hashCode * -1521134295 + IsThisRecordInTheControlParcelLogFile.GetHashCode();
            hashCode = hashCode * -1521134295 + IsIncompleteBeginEndControlParcelPair.GetHashCode();
            hashCode = hashCode * -1521134295 + UsesRunLengthCompression.GetHashCode();
            hashCode = hashCode * -1521134295 + CopyMode.GetHashCode();
            hashCode = hashCode * -1521134295 + ParcelLogFileImageSegmentIndex.GetHashCode();
            return hashCode;
        }
    }
}
