/*
 * Picks a feedback-cancellation object file by the device's firmware configuration, parses it for
 * the ModuleProcessor base, and drives uploading and running it on the device. The directory, the
 * file map, the configuration and the file path are each worked out on first use and then kept in
 * fields. Because of that caching, one instance doesn't see later changes to them.
 * RunModuleOnDeviceAsync uploads and then executes in one call, while UploadModuleAsync and
 * ExecuteModuleAsync do the two steps separately.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Serialization;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    public class FeedbackCancellationModuleProcessor : ModuleProcessor
    {
        private readonly CfxAndRCoreFile.Format _format;
        private readonly ICategorizedLogger _logger;

        private const string EncryptedExtension = ".enc";

        /// <summary>
        /// Optional; when it is absent, every path falls back to the relative "Assets" directory.
        /// </summary>
        [NeedsDependency(Required = false)] private ICommonDataPath _commonDataPath;
        [NeedsDependency] private IFirmwareConfigurationCommand _configurationCommand;

        private FirmwareConfigurationVersion _firmwareConfiguration;
        private string _fbcFilePath;
        private IDictionary<FirmwareConfigurationVersion, string> _fbcObjectFileMap;

        /// <summary>
        /// With no data path this gives "Assets" joined with "FBC", while the map below loads from
        /// the base path without "FBC".
        /// </summary>
        private string FbcDirectoryPath => Path.Combine(_commonDataPath?.GetCommonDataPath() ?? "Assets", "FBC");

        /// <summary>
        /// Queried once with false and then cached; a null answer isn't cached, so the command is
        /// asked again on the next access.
        /// </summary>
        private FirmwareConfigurationVersion FirmwareConfiguration =>
            _firmwareConfiguration = _firmwareConfiguration ??
                                     _configurationCommand.GetFirmwareConfigurationVersion(false);

        /// <summary>
        /// A configuration missing from the map makes the indexer throw, and nothing is cached
        /// then.
        /// </summary>
        private string FbcFilePath =>
            _fbcFilePath = _fbcFilePath ?? Path.Combine(FbcDirectoryPath, FbcToVersionMap[FirmwareConfiguration]);

        private IDictionary<FirmwareConfigurationVersion, string> FbcToVersionMap =>
            _fbcObjectFileMap ?? (_fbcObjectFileMap = FeedbackCancellationObjectFileMapProvider.Load(
                                      _commonDataPath?.GetCommonDataPath() ?? "Assets"));

        public FeedbackCancellationModuleProcessor(
            ICategorizedLogger logger,
            Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties,
            CfxAndRCoreFile.Format format) : base(memoryBankProperties)
        {
            _format = format;
            // A null logger becomes a discarding one, so the Debug calls need no null checks.
            _logger = logger ?? DiscardCategorizedLogger.Common;
        }

        /// <summary>
        ///     Uploads and executes the subprogram on the device
        /// </summary>
        /// <param name="expectedExecutionTime">
        ///     The time to wait after sending the command before communicating with
        ///     the device again
        /// </param>
        public async Task RunModuleOnDeviceAsync(TimeSpan expectedExecutionTime)
        {
            _logger.Debug($"Uploading DLM to device");
            var timer = Stopwatch.StartNew();
            await UploadModuleToDeviceAsync().ConfigureAwait(false);
            _logger.Debug($"DLM uploaded ({timer.Elapsed})");

            _logger.Debug("Executing subprogram");
            // Restarting the stopwatch makes the next log show only the execution time.
            timer.Restart();
            // Passes a fixed 30 s here, where ExecuteModuleAsync passes the expected time itself.
            await ExecuteSubprogramAsync(expectedExecutionTime, TimeSpan.FromSeconds(30), TimeSpan.FromMilliseconds(50))
                    .ConfigureAwait(false);
            _logger.Debug($"Subprogram executed ({timer.Elapsed})");
        }

        public async Task UploadModuleAsync()
        {
            _logger.Debug("Uploading DLM to device");
            var timer = Stopwatch.StartNew();
            await UploadModuleToDeviceAsync().ConfigureAwait(false);
            _logger.Debug($"DLM uploaded ({timer.Elapsed})");
        }

        public async Task ExecuteModuleAsync(TimeSpan expectedExecutionTime)
        {
            _logger.Debug("Executing subprogram");
            var timer = Stopwatch.StartNew();
            // TotalSeconds covers the whole span, so 1.5 s gives 1.5 s and 90 s gives 90 s.
            await ExecuteSubprogramAsync(expectedExecutionTime, TimeSpan.FromSeconds(expectedExecutionTime.TotalSeconds), TimeSpan.FromMilliseconds(50))
                    .ConfigureAwait(false);
            _logger.Debug($"Subprogram executed ({timer.Elapsed})");
        }

        /// <summary>
        /// The first call reads FbcFilePath, which queries the configuration and loads the map.
        /// </summary>
        protected override IObjectFile LoadObjectFile()
        {
            string file = null;

            // The encrypted copy is the same path with ".enc" added, so X becomes X.enc.
            var encryptedFile = FbcFilePath + EncryptedExtension;

            // Load from json file
            if (File.Exists(FbcFilePath))
                file = File.ReadAllText(FbcFilePath);

            // Load from encrypted json file
            else if (File.Exists(encryptedFile))
                file = Encoding.UTF8.GetString(DataEncryptor.Decrypt(File.ReadAllBytes(encryptedFile)));


            // When both files exist, the plain one is used; the encrypted one is decrypted and
            // read as UTF-8 only when the plain file is missing.
            if (file != null)
            {
                // Parse the result
                return CfxAndRCoreFile.Parse(_format, file, MemoryBankProperties);
            }
            
            // Reached when neither file exists; the message names only the plain path.
            throw new FileNotFoundException($@"File not found: {FbcFilePath}");
        }
    }
}
