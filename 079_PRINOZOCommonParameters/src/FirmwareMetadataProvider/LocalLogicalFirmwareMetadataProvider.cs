/*
 * Loads logical firmware metadata for a parameter interface version from files in a local
 * directory, choosing between an unencrypted ".xml" file and an encrypted ".md" file. The
 * constructors resolve the base and optional writable directory paths and fill in default services
 * and serializers. GetFirmwareMetadata goes through the application cache and, only on a cache
 * miss, calls LoadLocalFirmwareMetadataFile. That method checks the unencrypted file first and the
 * encrypted one second, accepting a file only when its reported major and minor version equal the
 * data-unit definition's. IsSupportedFilePresent applies the same version check without loading or
 * caching anything.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Definition.FirmwareStructures;
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;
using System.IO;
using System.Linq;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public partial class LocalLogicalFirmwareMetadataProvider : ILocalLogicalFirmwareMetadataProvider
    {
        /// <summary>
        /// Each extension is appended to the version's string form to build a file name, and each
        /// is paired with its own serializer below.
        /// </summary>
        private const string EncryptedFileExtension = ".md";
        private const string UnencryptedFileExtension = ".xml";

        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IDirectoryService _directoryService;
        private readonly IApplicationCache _applicationCache;
        private readonly IVersionReportingSerializer<LogicalFirmwareMetadata> _encryptedMetadataSerializer;
        private readonly IVersionReportingSerializer<LogicalFirmwareMetadata> _unencryptedMetadataSerializer;

        public LocalLogicalFirmwareMetadataProvider(
            string firmwareMetadataDirectoryPath,
            ICategorizedLogger categorizedLogger,
            IApplicationCache applicationCacheOverride = null,
            IVersionReportingSerializer<LogicalFirmwareMetadata> unencryptedMetadataSerializer = null,
            IVersionReportingSerializer<LogicalFirmwareMetadata> encryptedMetadataSerializer = null,
            IDirectoryService directoryService = null,
            string writableFirmwareMetadataDirectoryPath = null)
        {
            // The base path is mandatory, but the writable path may be null: the second
            // constructor passes null when no writable data path is given or it yields a blank
            // path.
            FirmwareMetadataDirectoryPath = firmwareMetadataDirectoryPath.ThrowIfNullOrWhiteSpace(nameof(firmwareMetadataDirectoryPath));
            _categorizedLogger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            _directoryService = directoryService ?? DirectoryService.Common;
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            WritableFirmwareMetadataDirectoryPath = writableFirmwareMetadataDirectoryPath;

            // The default unencrypted serializer is version tolerant over the metadata type, and
            // the default encrypted one is a data-unit serializer over protocol-buffer encoding
            // wrapped with encryption; supplied serializers replace them.
            _unencryptedMetadataSerializer = unencryptedMetadataSerializer ?? new VersionTolerantYaxSerializer<LogicalFirmwareMetadata>(new[] { typeof(LogicalFirmwareMetadata) });
            _encryptedMetadataSerializer = encryptedMetadataSerializer ?? new DataUnitSerializer<LogicalFirmwareMetadata>(LogicalFirmwareMetadataDataUnitDefinition.Common, new GpbSerializer<LogicalFirmwareMetadata>(), categorizedLogger).WithEncryption();
        }

        /// <summary>
        /// Constructs a provider for local firmware metadata files, and will automatically set the directory paths to the ones used by app data storage classes.
        /// </summary>
        public LocalLogicalFirmwareMetadataProvider(
            PRINOZO.Common.ComponentFramework.Data.ICommonDataPath commonDataPath,
            ICategorizedLogger categorizedLogger,
            IApplicationCache applicationCacheOverride = null,
            IVersionReportingSerializer<LogicalFirmwareMetadata> unencryptedMetadataSerializer = null,
            IVersionReportingSerializer<LogicalFirmwareMetadata> encryptedMetadataSerializer = null,
            IDirectoryService directoryService = null,
            IWritableDataPath writableDataPath = null) : this(
            ToFirmwareMetadataDirectoryPath(commonDataPath.ThrowIfNull(nameof(commonDataPath)).GetCommonDataPath()),
            categorizedLogger,
            applicationCacheOverride,
            unencryptedMetadataSerializer,
            encryptedMetadataSerializer,
            directoryService,
            ToFirmwareMetadataDirectoryPath(writableDataPath?.GetWritableDataPath()))
        {
        }

        /// <summary>
        /// GETs the firmware metadata for the requested version of logical parameter interface, OR THROWS AN EXCEPTION.
        /// </summary>
        /// <exception cref="FileNotFoundException">If no local firmware metadata file of the supported version was found.</exception>
        public ILogicalFirmwareMetadata GetFirmwareMetadata(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            logicalParameterInterfaceVersion.ThrowIfNull(nameof(logicalParameterInterfaceVersion));

            // Results are cached per interface version (two of them), so a file changed or
            // downloaded meanwhile is not reread for a version already cached.
            return _applicationCache
                .GetCache<ILogicalParameterInterfaceVersion, LogicalFirmwareMetadata>(nameof(LogicalFirmwareMetadata), 2)
                .AddOrGetExisting(
                    logicalParameterInterfaceVersion,
                    () => LoadLocalFirmwareMetadataFile(logicalParameterInterfaceVersion));
        }

        /// <summary>
        /// The unencrypted file is tried first, so when both variants carry a supported version the
        /// ".xml" file wins. A file with the wrong version counts as absent, and if neither passes,
        /// the method throws instead of returning null.
        /// </summary>
        private LogicalFirmwareMetadata LoadLocalFirmwareMetadataFile(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            // The interface version's ToString result is the bare file name, so "X" leads to
            // checking "X.xml" and then "X.md".
            var fileName = logicalParameterInterfaceVersion.ToString();

            if (IsSupportedFileExtensionPresent(fileName, UnencryptedFileExtension, _unencryptedMetadataSerializer))
            {
                return DeserializeUsingFileExtension(fileName, UnencryptedFileExtension, _unencryptedMetadataSerializer);
            }

            if (IsSupportedFileExtensionPresent(fileName, EncryptedFileExtension, _encryptedMetadataSerializer))
            {
                return DeserializeUsingFileExtension(fileName, EncryptedFileExtension, _encryptedMetadataSerializer);
            }

            // The reported path is the base directory joined with the bare name, with no extension
            // and no writable directory.
            var attemptedPath = Path.Combine(FirmwareMetadataDirectoryPath, fileName);
            throw new FileNotFoundException($"No local firmware metadata file of the supported version was found for logical parameter interface version {attemptedPath}");
        }

        public string FirmwareMetadataDirectoryPath { get; }
        public string WritableFirmwareMetadataDirectoryPath { get; }

        /// <summary>
        /// Returns true when either variant passes the version check. It bypasses the cache, so it
        /// reflects the files as they are now, even for a version already cached.
        /// </summary>
        public bool IsSupportedFilePresent(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            var fileName = logicalParameterInterfaceVersion.ToString();

            return IsSupportedFileExtensionPresent(fileName, UnencryptedFileExtension, _unencryptedMetadataSerializer)
                || IsSupportedFileExtensionPresent(fileName, EncryptedFileExtension, _encryptedMetadataSerializer);
        }

        /// <summary>
        /// The serializer reads through the directory service. After deserializing, every group in
        /// every context is walked so that parameters can navigate back to their owning group.
        /// </summary>
        private LogicalFirmwareMetadata DeserializeUsingFileExtension(string fileName, string fileExtension, ISerializer<LogicalFirmwareMetadata> serializer)
        {
            var filePath = GetMetadataFilePath(fileName, fileExtension);

            _categorizedLogger.Info(FormattableString.Invariant($"Loading Firmware Metadata for {fileName} from {filePath}."));
            var result = serializer.DeserializeFromFile(filePath, _directoryService);

            // Ensure all Logical Parameters refer back to the appropriate group.
            foreach (var group in result.Contexts.Select(x => x.Groups.Values).SelectMany(x => x))
            {
                foreach (ILogicalParameter logicalParameter in group.Parameters.Values)
                {
                    // Only parameters of the concrete LogicalParameter type get the back
                    // reference; other ILogicalParameter implementations are left unchanged.
                    if (logicalParameter is LogicalParameter casted)
                    {
                        casted.SetParameterGroup(group);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false without reading anything when the built path is null or blank. Otherwise
        /// it reads only the file's reported version and requires an exact match of major and
        /// minor, ignoring build and revision. For example, if the definition is 2.1, a file
        /// reporting 2.1.7 is accepted and 2.2.0 is rejected.
        /// </summary>
        private bool IsSupportedFileExtensionPresent(string fileName, string fileExtension, IVersionReportingSerializer<LogicalFirmwareMetadata> versionReportingSerializer)
        {
            var filePath = GetMetadataFilePath(fileName, fileExtension);
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            Version version = versionReportingSerializer.GetVersionFromFile(filePath, _directoryService);
            return version.Major == LogicalFirmwareMetadataDataUnitDefinition.Common.Major
                && version.Minor == LogicalFirmwareMetadataDataUnitDefinition.Common.Minor;
        }

        /// <summary>
        /// A null or blank parent yields null rather than a relative folder, which keeps an absent
        /// writable path null. Otherwise the definition's name is appended as a subfolder.
        /// </summary>
        private static string ToFirmwareMetadataDirectoryPath(string parentDirectoryPath)
        {
            if (string.IsNullOrWhiteSpace(parentDirectoryPath))
            {
                return null;
            }

            return Path.Combine(parentDirectoryPath, LogicalFirmwareMetadataDataUnitDefinition.Common.Name);
        }
    }
}
