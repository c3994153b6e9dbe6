/*
 * Supplies firmware metadata by delegating to a local provider, and first fetches the encrypted
 * ".md" file over HTTP when the local provider reports no supported file. One lock covers the
 * presence check, the download and the load, so concurrent callers on one instance cannot start
 * duplicate downloads. Downloaded files go to the local provider's writable directory when it has
 * one, otherwise to its base directory.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public class WebLogicalFirmwareMetadataProvider : ILogicalFirmwareMetadataProvider
    {
        private readonly IDirectoryService _directoryService;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILocalLogicalFirmwareMetadataProvider _localProvider;

        /// <summary>
        /// Unlike the local provider's own constructor, this one throws when the writable data path
        /// is null.
        /// </summary>
        public WebLogicalFirmwareMetadataProvider(PRINOZO.Common.ComponentFramework.Data.ICommonDataPath commonDataPath, IWritableDataPath writableDataPath, ICategorizedLogger categorizedLogger) : this(
            new LocalLogicalFirmwareMetadataProvider(commonDataPath, categorizedLogger, null, null, null, null, writableDataPath.ThrowIfNull(nameof(writableDataPath))), categorizedLogger)
        {
        }

        private readonly object _fileDownloadLock = new object();

        public WebLogicalFirmwareMetadataProvider(ILocalLogicalFirmwareMetadataProvider localLogicalFirmwareMetadataProvider, ICategorizedLogger categorizedLogger, IDirectoryService directoryService = null, IHttpClientFactory httpClientFactory = null)
        {
            _localProvider = localLogicalFirmwareMetadataProvider.ThrowIfNull(nameof(localLogicalFirmwareMetadataProvider));
            _categorizedLogger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            _directoryService = directoryService ?? DirectoryService.Common;
            _httpClientFactory = httpClientFactory ?? HttpClientFactory.Common;
        }

        /// <summary>
        /// Gets the Firmware Metadata for the given Logical Parameter Interface version.
        /// Downloads first from the CDN when a local file is unavailable.
        /// </summary>
        /// <exception cref="ISerializer{LogicalFirmwareMetadata}">Throws Exceptions from the underlying implementation in PRINOZO.Common</exception>
        public ILogicalFirmwareMetadata GetFirmwareMetadata(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            logicalParameterInterfaceVersion.ThrowIfNull(nameof(logicalParameterInterfaceVersion));

            // The lock is per instance and is held across the network download, so other callers
            // wait until it finishes.
            lock (_fileDownloadLock)
            {
                // A present file whose version is unsupported counts as missing, so it also
                // triggers a download. If the downloaded file still fails the version check, the
                // local load below throws FileNotFoundException.
                if (!_localProvider.IsSupportedFilePresent(logicalParameterInterfaceVersion))
                {
                    DownloadMetadataFileFromCdn(logicalParameterInterfaceVersion);
                }

                return _localProvider.GetFirmwareMetadata(logicalParameterInterfaceVersion);
            }
        }

        private void DownloadMetadataFileFromCdn(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            // Only the encrypted variant is downloaded, named with the same version string and
            // extension that the local provider checks.
            string fileName = FormattableString.Invariant($"{logicalParameterInterfaceVersion}.md");
            string hpDarwinMajorVersionNumber = "3.0";
            string url = FormattableString.Invariant($"https://softwaredownload.vendor.example/FirmwareMetadata/{hpDarwinMajorVersionNumber}/{fileName}");

            // The writable directory is preferred, and the base directory is the fallback when no
            // writable path was resolved.
            string directoryPath = _localProvider.WritableFirmwareMetadataDirectoryPath ?? _localProvider.FirmwareMetadataDirectoryPath;
            string downloadedFilePath = Path.Combine(directoryPath, fileName);

            _categorizedLogger.Info("Downloading MD file from " + url + " to " + downloadedFilePath);
            _directoryService.EnsureDirectoryExists(directoryPath);

            // The download is awaited synchronously, so the file is complete before the local
            // provider is asked to load it.
            _httpClientFactory.DownloadFileAsync(url, downloadedFilePath, _directoryService).AwaitSynchronously();
        }
    }
}
