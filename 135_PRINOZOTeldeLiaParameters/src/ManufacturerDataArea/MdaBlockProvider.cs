/*
 * Loads manufacturer data area memory blocks from versioned files on disk and keeps them in an
 * application cache. GetMdaMemoryBlock logs the request, picks a cache named after the identity
 * and keyed by version, and supplies LoadMemoryBlock as the loader for a missing entry; the result
 * then passes through DeepClone before it is returned. LoadMemoryBlock maps identity and version
 * to a file under the data unit folder, throws MdaVersionIsNotSupportedException when no such file
 * exists, and otherwise deserializes the block.
 */
namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    using System;
    using System.IO;
    using Common.ComponentFramework.Data;
    using Common.ComponentFramework.Utils;
    using Common.DataAccess.DataUnits;
    using Common.Extensions.System;
    using Common.Logging;
    using Common.Parameters.MemoryModel.Entity;
    using Common.Serialization;

    /// <summary>
    /// Provides MDA memory blocks given the required MDA version.
    /// </summary>
    public class MdaBlockProvider : IMdaBlockProvider
    {
        /// <summary>
        /// Appended after a dot in CreateFilepath, so the value carries no leading dot.
        /// </summary>
        public const string DataUnitFileExtension = "mda";

        private readonly string _dataUnitPath;

        private readonly IDirectoryService _directoryService;

        private readonly IApplicationCache _applicationCache;

        private readonly ISerializer<MemoryBlock> _memoryBlockSerializer;

        /// <summary>
        /// Only the data path and logger are required; each other dependency falls back to a shared
        /// Common instance when null. The logger is used here only to build the default serializer,
        /// and the data unit folder is resolved once, so later changes to the common data path are
        /// not picked up.
        /// </summary>
        public MdaBlockProvider(ICommonDataPath commonDataPath, ICategorizedLogger categorizedLogger, IDirectoryService directoryService = null, ISerializer<MemoryBlock> memoryBlockSerializer = null, IApplicationCache applicationCacheOverride = null)
        {
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            categorizedLogger.ThrowIfNull(nameof(categorizedLogger));

            _directoryService = directoryService ?? DirectoryService.Common;
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _dataUnitPath = Path.Combine(commonDataPath.GetCommonDataPath(), ManufacturerDataAreaDataUnitDefinition.Common.Name);
            _memoryBlockSerializer = memoryBlockSerializer ?? ManufacturerDataAreaDefinitionSerializer.CreateForEncryptedGpbSerialization(categorizedLogger);
        }

        public MemoryBlock GetMdaMemoryBlock(MdaIdentity identity, Version version, ICategorizedLogger logger)
        {
            logger.Info(FormattableString.Invariant($"Loading {identity} MDA block for version '{version}'."));
            // One cache per identity, so blocks for different identities never share entries even
            // when their versions are equal.
            var cacheName = FormattableString.Invariant($"{nameof(MdaBlockProvider)}-{identity}");
            return _applicationCache.GetCache<Version, MemoryBlock>(cacheName).AddOrGetExisting(version, () => LoadMemoryBlock(identity, version)).DeepClone();
        }

        private MemoryBlock LoadMemoryBlock(MdaIdentity identity, Version version)
        {
            var filePath = CreateFilepath(_dataUnitPath, identity, version);
            // Checked first so that an unknown version surfaces as
            // MdaVersionIsNotSupportedException naming that version, not as a failure to open the
            // file.
            if (!_directoryService.FileExists(filePath))
            {
                throw new MdaVersionIsNotSupportedException(version);
            }

            using (var file = _directoryService.OpenReadFile(filePath))
            {
                return _memoryBlockSerializer.Deserialize(file);
            }
        }

        private static string CreateFilepath(string dataUnitPath, MdaIdentity identity, Version version)
        {
            // Only Major and Minor reach the file name: for version 3.2.1 and identity name X the
            // file is X/3.2.mda under the data unit folder. So 3.2.0 and 3.2.5 read the same file,
            // yet they remain separate cache keys because Version equality compares all
            // components.
            return Path.Combine(dataUnitPath, identity.Name, FormattableString.Invariant($"{version.Major}.{version.Minor}.{DataUnitFileExtension}"));
        }
    }
}
