namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    using PRINOZO.Common.Encryption;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.Common.Serialization;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    ///     Handles all FWI-related and asset-related work to produce an NVM Asset Map.
    /// </summary>
    public class NonvolatileMemoryMapFactory : INonvolatileMemoryMapFactory
    {
        /// <summary>
        ///     The root folder where the parameter set (*.fwi) definitions should exist.
        /// </summary>
        public const string FwiImageDefinitionDirectory = "image_definition";

        /// <summary>
        ///     The full name for the fwi file to use.
        /// </summary>
        public const string FwiImageDefinitionFileName = "dfu.fwi";

        /// <summary>
        ///     The full name for the fwi file to use when the hardware boundary supports compression, and a non-FSM needs its
        ///     voice data segment removed so that it can retain a default input response curve after the FSM validates the DFU
        ///     package.
        /// </summary>
        public const string FwiEmptyVoiceDataImageDefinitionFileName = "dfu_no_voice.fwi";

        /// <summary>
        ///     The ID string for the build type condition definition in the fwi file.
        /// </summary>
        public const string BuildTypeConditionIdString = "build";

        /// <summary>
        ///     The ID string for the style condition definition in the fwi file.
        /// </summary>
        private const string ParameterSetStyleConditionString = "style";

        /// <summary>
        ///     Temporary convenience variable to store interim data during the algorithm. 
        /// </summary>
        private string _currentPackageFwiFilePath;

        /// <summary>
        /// Mean .... ~ 2.2KB
        /// Median ... ~ 1.8K
        /// Max ... ~ 30.9KB
        /// Guess at most of the assets being between 20 and 50% of the Max.
        /// </summary>
        private const int EstimatedMeanNvmAssetFileSizeInBytes = 100000;

        /// <summary>
        ///     The string name used in the Fwi File that corresponds to the 'flash' target memory.
        /// </summary>
        public const string FwiFileStringNameForFlashTargetMemory = "flash";

        /// <summary>
        ///     The string name used in the Fwi File that corresponds to the 'eeprom' target memory.
        /// </summary>
        private const string FwiFileStringNameForEepromTargetMemory = "eeprom";

        private const string WiredAidPreIp3ParameterSetStyleValue = "C12R01";

        private const string WiredAidIp3ParameterSetStyleValue = "GalaxyCicIicZnAir";

        /// <summary>
        ///     The read stream buffer size when reading into memory via <see cref="DecryptAnAssetFileAndReadAllBytesAsync(Stream)" />
        /// </summary>
        private const int IntermediateAssetStreamBufferSize = 4096;

        /// <summary>
        ///     The directory service to use with all internal file reads.
        /// </summary>
        private readonly IDirectoryService _directoryService;

        /// <summary>
        ///     The serializer to use with all FWI parsing.
        /// </summary>
        private readonly ISerializer<FwiFileEntity> _packageMetadataSerializer;

        /// <param name="directoryService">The directory service to use when reading file assets.</param>
        /// <param name="packageMetadataSerializer">
        ///     Optional. The serializer to use when deserializing the FWI file metadata. When not
        ///     supplied, this will construct a <seealso cref="YaxSerializer{T}"/> and <see cref="SerializerExtensions.WithEncryption{T}" />
        ///     serialization instance.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when the <paramref name="directoryService" /> is <see langword="null" />.
        /// </exception>
        public NonvolatileMemoryMapFactory(IDirectoryService directoryService, ISerializer<FwiFileEntity> packageMetadataSerializer = null)
        {
            this._directoryService = directoryService.ThrowIfNull(nameof(directoryService));
            // Without a supplied serializer, the definition is read with a YAX serializer wrapped
            // for encryption.
            this._packageMetadataSerializer = packageMetadataSerializer ?? new YaxSerializer<FwiFileEntity>().WithEncryption();
        }

        /// <inheritdoc cref="INonvolatileMemoryMapFactory.CreateNonvolatileMemoryMapAsync(IDeviceFirmwareUpdatePackage, IHasPackageFormatVersion, string)" />
        /// <exception cref="InvalidOperationException">
        ///     Thrown when the FWI Style metadata does not match with any existing assets, including falling back from
        ///     a special pre-IP3 parameter set to an IP3+ parameter set. <br /> Also thrown when an image segment memory asset target
        ///     does not match the firmware interface's memory asset ID value for the associated memory name.
        /// </exception>
        public async Task<IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection>> CreateNonvolatileMemoryMapAsync(IDeviceFirmwareUpdatePackage deviceFirmwareUpdatePackage, IHasPackageFormatVersion packageFormatVersion, string parameterSetStyle)
        {
            // Throws on a null or empty style before any file is loaded.
            parameterSetStyle.ThrowIfNullOrEmpty(nameof(parameterSetStyle));

            FwiFileEntity fwiFileEntity = this.GetFwiFileEntity(
                                              deviceFirmwareUpdatePackage,
                                              packageFormatVersion,
                                              parameterSetStyle);

            // Single throws unless the image definition has exactly one style condition, compared
            // without regard to case, so a file with none or with duplicates fails before any
            // asset is read.
            ConditionDefinition styleCondition = fwiFileEntity.ConditionDefinitions.Single(cond => cond.Id.Equals(ParameterSetStyleConditionString, StringComparison.OrdinalIgnoreCase));

            // A style missing from the style condition's values is an error, except for the one
            // wired pre-IP3 style, which may be served by the IP3 style's assets when the file
            // lists them.
            if (!GetDoesDfuFwiFileContainAnyMatchingAssetsForParameterSetStyle(styleCondition, parameterSetStyle))
            {
                if (parameterSetStyle.Equals(WiredAidPreIp3ParameterSetStyleValue, StringComparison.OrdinalIgnoreCase) && GetDoesDfuFwiFileContainAnyMatchingAssetsForParameterSetStyle(styleCondition, WiredAidIp3ParameterSetStyleValue))
                {
                    // From here on the substituted style is the one used to filter segments, so
                    // the caller's value no longer appears in the map.
                    parameterSetStyle = WiredAidIp3ParameterSetStyleValue;
                }
                else
                {
                    throw new InvalidOperationException($"{deviceFirmwareUpdatePackage.PackagePath}'s dfu.fwi doesn't have matching assets for ParameterSetStyle {parameterSetStyle}");
                }
            }

            // Single throws unless the definition holds exactly one image.
            Image firmwareImageDefinition = fwiFileEntity.Images.Single();
            // The divisor only sets the starting capacity and the list grows past it. For example,
            // 90 segments start the list at room for 10.
            List<ImageSegment> filteredImageSet = new List<ImageSegment>(firmwareImageDefinition.ImageSegments.Length / 9);

            byte eepromTargetMemoryId = 3;
            byte flashTargetMemoryId = 4;

            // These guards keep the hard-coded memory IDs in step with the generated enumeration,
            // so the dictionary keys and the casts below refer to the right memories.
            if (!Enum.IsDefined(typeof(MemoryTargetIdsV1), (int)eepromTargetMemoryId) || eepromTargetMemoryId != (int)MemoryTargetIdsV1.EzairoEeprom)
            {
                throw new InvalidOperationException($"The eeprom target memory ID value {eepromTargetMemoryId} did not match the Piccolo interface definition value for enumeration {MemoryTargetIdsV1.EzairoEeprom}");
            }

            if (!Enum.IsDefined(typeof(MemoryTargetIdsV1), (int)flashTargetMemoryId) || flashTargetMemoryId != (int)MemoryTargetIdsV1.EzairoFlash)
            {
                throw new InvalidOperationException($"The eeprom target memory ID value {flashTargetMemoryId} did not match the Piccolo interface definition value for enumeration {MemoryTargetIdsV1.EzairoFlash}");
            }

            foreach (ImageSegment slot in firmwareImageDefinition.ImageSegments)
            {
                // A segment with no conditions applies to every build type and style, so it is
                // kept as is.
                if (slot == null || !(slot.Conditions?.Count >= 1))
                {
                    filteredImageSet.Add(slot);
                    continue;
                }

                // Pull in the matching EEPROM build type and device style.
                if (slot.Conditions.Any(condition => condition.ConditionMatchesBuildType(deviceFirmwareUpdatePackage.BuildType)))
                {
                    // Keeps a segment whose build type matches and which has no style condition,
                    // so it applies to every style of that build.
                    if (slot.Conditions.All(condition => !condition.Id.Equals(ParameterSetStyleConditionString, StringComparison.OrdinalIgnoreCase)))
                    {
                        filteredImageSet.Add(slot);
                        continue;
                    }
                }

                // Pull in all non-build type conditions.
                if (slot.Conditions.All(condition => !condition.Id.Equals(BuildTypeConditionIdString, StringComparison.OrdinalIgnoreCase)))
                {
                    // Keeps a segment with no build condition when any of its condition values
                    // equals the style, compared without regard to case. The value is compared
                    // whatever the condition's ID is.
                    if (slot.Conditions.Any(condition => condition.Value.Equals(parameterSetStyle, StringComparison.OrdinalIgnoreCase)))
                    {
                        filteredImageSet.Add(slot);
                        continue;
                    }
                }

                // Pull in most of the entries that match filter criteria
                if (slot.Conditions.Any(condition => condition.ConditionMatchesBuildType(deviceFirmwareUpdatePackage.BuildType)))
                {
                    // Keeps a segment that matches both the build type and the style. The continue
                    // statements above ensure a segment is added at most once.
                    if (slot.Conditions.Any(condition => condition.Value.Equals(parameterSetStyle, StringComparison.OrdinalIgnoreCase)))
                    {
                        filteredImageSet.Add(slot);
                    }
                }
            }

            // One collection for eeprom and one for flash.
            const int defaultAssetCollectionCount = 2;

            var assets = new Dictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection>(defaultAssetCollectionCount);

            // Line this up and wait for operations to complete
            IEnumerable<ImageSegment> eepromAssets = filteredImageSet.Where(segments => segments.TargetMemory.Equals(FwiFileStringNameForEepromTargetMemory, StringComparison.OrdinalIgnoreCase));
            IEnumerable<ImageSegment> flashAssets = filteredImageSet.Where(segments => segments.TargetMemory.Equals(FwiFileStringNameForFlashTargetMemory, StringComparison.OrdinalIgnoreCase));
            // This must be set before the asset calls below, because they read the asset folder
            // from this field rather than from a parameter.
            this._currentPackageFwiFilePath = Path.Combine(deviceFirmwareUpdatePackage.PackagePath, FwiImageDefinitionDirectory);
            // The eeprom assets are built and awaited before the flash assets, so their files are
            // read one after the other.
            SortedList<uint, INonvolatileMemoryDataBlockAsset> nonvolatileMemoryDataAssetsByOffset = await this.CreateAssetsAndSortByOffsetAsync(eepromAssets, (MemoryTargetIdsV1)eepromTargetMemoryId).ConfigureAwait(false);
            SortedList<uint, INonvolatileMemoryDataBlockAsset> flashOffsetSortedAssets = await this.CreateAssetsAndSortByOffsetAsync(flashAssets, (MemoryTargetIdsV1)flashTargetMemoryId).ConfigureAwait(false);

            // Each collection holds its assets in ascending target address order, because it takes
            // the values of the sorted list.
            assets.Add((MemoryTargetIdsV1)eepromTargetMemoryId, new NonvolatileMemoryAssetsCollection(MemoryIdentifier.EzairoEeprom, nonvolatileMemoryDataAssetsByOffset.Values.AsReadOnlyCollection()));
            assets.Add((MemoryTargetIdsV1)flashTargetMemoryId, new NonvolatileMemoryAssetsCollection(MemoryIdentifier.EzairoFlash, flashOffsetSortedAssets.Values.AsReadOnlyCollection()));
            return assets;
        }

        /// <summary>
        ///     Gets the Firmware Image Definition <see cref="FwiFileEntity" /> for a given <paramref name="deviceFirmwareUpdatePackage" />
        ///     that has been retrieved from DFU Package Service. This is an encapsulated private method that gets the FWI file entity based on some 
        ///     guard logic, which will be primarily used for the Preferred Empty Voice Data NVM Asset Map. If the <paramref name="packageFormatVersion"/> doesn't
        ///     ( support Compression [See <see cref="HasPackageFormatVersionExtensions.GetAreCompressedApplicationPackageDataBlocksSupported(IHasPackageFormatVersion)"/>])
        ///     and/or the <paramref name="deviceFirmwareUpdatePackage"/>.<see cref="IDeviceFirmwareUpdatePackage.PreferEmptyVoiceDataFile"/> is <see langword="false"/>, 
        ///     this will get the default Firmware Image Definition file. If both booleans return as <see langword="true"/>, then this will get the "Preferred Empty
        ///     Voice Data FWI file Definition, and if that doesn't exist, it will use fallback logic to get the default Firmware Image Definition File.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062: Validate arguments of public methods.", Justification = "Checked at public API.")]
        private FwiFileEntity GetFwiFileEntity(IDeviceFirmwareUpdatePackage deviceFirmwareUpdatePackage, IHasPackageFormatVersion packageFormatVersion, string parameterSetStyle)
        {
            // The no-voice definition is tried only when the package format supports compressed
            // data blocks and the package prefers the empty voice data file. Otherwise the default
            // definition is loaded.
            bool shouldUseEmptyVoiceDataImageDefinition = packageFormatVersion.GetAreCompressedApplicationPackageDataBlocksSupported() && deviceFirmwareUpdatePackage.PreferEmptyVoiceDataFile;
            string dfuFileName = shouldUseEmptyVoiceDataImageDefinition ? FwiEmptyVoiceDataImageDefinitionFileName : FwiImageDefinitionFileName;
            string firmwareImageDefinitionPath = Path.Combine(deviceFirmwareUpdatePackage.PackagePath, FwiImageDefinitionDirectory, dfuFileName);

            FwiFileEntity fwiFileEntity = FwiFileEntity.Load(
                this._directoryService.FindEncryptedFilePath(firmwareImageDefinitionPath),
                this._directoryService,
                this._packageMetadataSerializer);

            // The no-voice definition is kept only if its image has a compressible segment. That
            // segment must either name the no-voice EEPROM file and carry no incremental segment
            // ID, or carry the listed incremental segment ID. SingleOrDefault still throws if the
            // file defines more than one image.
            if (shouldUseEmptyVoiceDataImageDefinition
                && fwiFileEntity.Images.SingleOrDefault(x => x.ImageSegments?.Any(
                                                                 y => y.CompressIfSupported && ((!y.IncrementalDfuSegmentId.HasValue && (y.File?.EndsWith(
                                                                                                     "EEPROM_NoVoiceData1.de",
                                                                                                     StringComparison.OrdinalIgnoreCase) ?? false)) || (y.IncrementalDfuSegmentId.HasValue
                                                                                                                                        && y.IncrementalDfuSegmentId.Value == 3569210905))) ?? false) == null)
            {
                // In this case the default definition is loaded instead, so a package without a
                // usable no-voice file still updates, only without the size benefit.
                Logger.Common().BindCategory("DFU").Warn($"The empty voice data file for the package {deviceFirmwareUpdatePackage.FirmwareVersion} either couldn't be located or cannot be compressed, eliminating any performance gains by using it.");

                // we don't have a file to fall back on that doesn't break existing functionality, so default it.
                dfuFileName = FwiImageDefinitionFileName;
                firmwareImageDefinitionPath = Path.Combine(deviceFirmwareUpdatePackage.PackagePath, FwiImageDefinitionDirectory, dfuFileName);
                fwiFileEntity = FwiFileEntity.Load(
                    this._directoryService.FindEncryptedFilePath(firmwareImageDefinitionPath),
                    this._directoryService,
                    this._packageMetadataSerializer);
            }

            return fwiFileEntity;
        }

        /// <summary>
        ///     Validates that the definition contains the requested set.
        /// </summary>
        /// <param name="styleCondition">
        ///     The condition that contains all configurable variations of the NVM Asset Map.
        /// </param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool GetDoesDfuFwiFileContainAnyMatchingAssetsForParameterSetStyle(ConditionDefinition styleCondition, string parameterSetStyle)
        {
            // A missing style condition or a missing value list counts as no match rather than
            // throwing. Style IDs are compared without regard to case.
            return styleCondition?.Values?.Any(style => style.Id.Equals(parameterSetStyle, StringComparison.OrdinalIgnoreCase)) ?? false;
        }

        /// <summary>
        ///     Utility method to create a <see cref="NonvolatileMemoryDataAsset" /> from each <see cref="ImageSegment" /> in the
        ///     <paramref name="imageSegments" />, then sort them into a <see cref="SortedList{TKey,TValue}" />.
        /// </summary>
        /// <param name="imageSegments">
        ///     The collection of image segments that came from a parameter set definition to convert and sort
        ///     into a <see cref="SortedList{TKey,TValue}" />.
        /// </param>
        /// <param name="targetMemoryId">The target memory ID to associate all assets in the segment to.</param>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2202: Object 'intermediateAssetStream' can be disposed more than once in method 'NonvolatileMemoryMapFactory.CreateAssetsAndSortByOffsetAsync(IEnumerable<ImageSegment> imageSegments, int targetMemoryId)'. To avoid generating a System.ObjectDisposedException you should not call Dispose more than one time on an object.")]
        private async Task<SortedList<uint, INonvolatileMemoryDataBlockAsset>> CreateAssetsAndSortByOffsetAsync(IEnumerable<ImageSegment> imageSegments, MemoryTargetIdsV1 targetMemoryId)
        {
            var offsetSortedAssets = new SortedList<uint, INonvolatileMemoryDataBlockAsset>(imageSegments.Count());
            foreach (ImageSegment image in imageSegments)
            {
                INonvolatileMemoryDataBlockAsset asset = await this.CreateOrGetCachedImageCollectionByTargetMemory(image, this._currentPackageFwiFilePath, targetMemoryId).ConfigureAwait(false);

                // SortedList.Add throws ArgumentException on a repeated key, so two segments that
                // target the same address in one memory fail the whole map.
                offsetSortedAssets.Add(asset.TargetAddress, asset);
            }

            return offsetSortedAssets;
        }

        /// <summary>
        ///     Given an <see cref="ImageSegment" />, from an FWI file, creates an <see cref="INonvolatileMemoryDataBlockAsset" />
        /// </summary>
        /// <param name="image">
        ///     The image read from the FWI file.
        /// </param>
        [SuppressMessage(
            "Microsoft.Design", 
            "CA1031: Do not catch general exception types.", 
            Justification = "We want to capture some errors, and treat them as recoverable for reporting and debugging success.")]
        private async Task<INonvolatileMemoryDataBlockAsset> CreateOrGetCachedImageCollectionByTargetMemory(ImageSegment image, string fwiFilePath, MemoryTargetIdsV1 targetMemoryId)
        {
            string encryptedAwareFilePath = Path.Combine(
                fwiFilePath,
                image.File);

            encryptedAwareFilePath = this._directoryService.FindEncryptedFilePath(encryptedAwareFilePath);

            // An empty asset file is never opened or decrypted. It becomes an asset with no data
            // and a checksum of -1.
            if (this._directoryService.GetFileLength(encryptedAwareFilePath) == 0)
            {
                return CreateAssetFromSegment(image, encryptedAwareFilePath, new byte[] { }, -1, targetMemoryId);
            }

            // The decrypted stream is disposed along with the file stream, in reverse order of
            // opening.
            using (Stream currentStream = this._directoryService.OpenReadFile(encryptedAwareFilePath), decryptedStream = DataEncryptor.Decrypt(currentStream, null))
            {
                byte[] decryptedBytes = await DecryptAnAssetFileAndReadAllBytesAsync(decryptedStream).ConfigureAwait(false);

                // A file whose content decrypts to nothing gets the same empty asset and -1
                // checksum as a zero-length file.
                if (decryptedBytes.Length == 0)
                {
                    return CreateAssetFromSegment(image, encryptedAwareFilePath, new byte[] { }, -1, targetMemoryId);
                }

                using (var deflatedAsciiStream = new MemoryStream(decryptedBytes))
                using (var deflatedAsciiStreamBytes = new ReadonlyChecksummedAsciiByteResourceConsumer(new MemoryStream(decryptedBytes)))
                {
                    // The buffer is sized to the consumer's decoded length rather than to the
                    // decrypted byte count, so it holds exactly the decoded bytes.
                    var decodedBytesFromAscii = new byte[deflatedAsciiStreamBytes.Length];
                    await deflatedAsciiStreamBytes.ReadBytesAsync(decodedBytesFromAscii, 0, deflatedAsciiStreamBytes.Length).ConfigureAwait(false);
                    // The checksum passed on is the consumer's after the full read, so the read
                    // must finish before the asset is built.
                    return CreateAssetFromSegment(image, encryptedAwareFilePath, decodedBytesFromAscii, deflatedAsciiStreamBytes.CurrentChecksum, targetMemoryId);
                }
            }
        }

        /// <summary>
        ///     Creates the nonvolatile memory asset for an image segment and its data.
        /// </summary>
        private static INonvolatileMemoryDataBlockAsset CreateAssetFromSegment(ImageSegment imageSegment, string filePath, byte[] data, int checksum, MemoryTargetIdsV1 targetMemoryId)
        {
            // The incremental segment ID and hash are passed only when the segment defines them.
            // Otherwise they stay null.
            return new NonvolatileMemoryDataAsset(
                imageSegment.Offset,
                targetMemoryId,
                filePath,
                data,
                checksum,
                compressDataPayload: imageSegment.CompressIfSupported,
                imageSegment.IncrementalDfuSegmentId.HasValue ? (int?)imageSegment.IncrementalDfuSegmentId.Value : null,
                imageSegment.IncrementalDfuHash.HasValue ? (int?)imageSegment.IncrementalDfuHash.Value : null);
        }

        /// <summary>
        ///     Helper method to alleviate nesting concerns for readonly streams opened against a DFU package asset.
        /// </summary>
        /// <param name="assetStream">
        ///     The current read stream to read against.
        /// </param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1031: Do not catch general exception types.",
            Justification = "Expects an error type of FormatException, but invalid streams could also throw in additional ways.")]
        private static async Task<byte[]> DecryptAnAssetFileAndReadAllBytesAsync(Stream assetStream)
        {
            // The length is used only as a starting capacity. A stream that cannot seek starts at
            // the estimate and the list grows as needed. For example, a seekable 2,200-byte stream
            // starts the list at 2,200.
            int fileSize = assetStream.CanSeek ? (int)assetStream.Length : EstimatedMeanNvmAssetFileSizeInBytes;
            var results = new List<byte>(fileSize);
            var intermediateBuffer = new byte[IntermediateAssetStreamBufferSize];
            int currentReadBytes;
            // Reads until ReadAsync returns 0, and copies only the bytes actually read on each
            // pass. For example, a 5,000-byte stream arrives as 4,096 bytes and then 904.
            while ((currentReadBytes = await assetStream.ReadAsync(intermediateBuffer, 0, IntermediateAssetStreamBufferSize).ConfigureAwait(false)) > 0)
            {
                results.AddRange(intermediateBuffer.Take(currentReadBytes));
            }

            // The result is a new array of exactly the bytes read, whatever the starting capacity
            // was.
            return results.ToArray();
        }
    }
}
