/*
 * Discovers firmware versions stored as directories under a root folder and builds fwi-based
 * firmware loaders for them. A version is found either by scanning the root recursively
 * (GetAvailableFirmwareVersionsAsync) or by probing one version's directory directly
 * (GetSingleFirmwareLoaderAsync). Both paths record the directory and a loader per version in two
 * concurrent caches, which are written together and cleared together when the root changes. Style
 * and build queries read load conditions from the cached loader's image. GetFirmwareLoaderAsync
 * looks up the cached directory and builds a fresh loader carrying the caller's style and build.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareLoad.Implementation
{
    /// <summary>
    /// Provides methods to query and create firmware loaders from file system based firmware repositories using the file format fwi.xml.
    /// </summary>
    public class FwiFileFirmwareLoaderFactory : IFileSystemBasedFirmwareLoaderFactory
    {
        /// <summary>
        /// Creates an instance of the <see cref="FwiFileFirmwareLoaderFactory"/> class.
        /// </summary>
        public FwiFileFirmwareLoaderFactory(IProtocol firmwareProtocol, ILogicalFirmwareMetadataProvider metadataProvider, ICategorizedLogger categorizedLogger = null, IDirectoryService directoryService = null, IFwiFirmwareImageFactoryProvider fwiFirmwareImageFactoryProviderOverride = null)
        {
            _firmwareProtocol = firmwareProtocol.ThrowIfNull(nameof(firmwareProtocol));
            _metadataProvider = metadataProvider.ThrowIfNull(nameof(metadataProvider)); ;
            _logger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            // Without an override, the fwi image factory provider and directory service fall back
            // to defaults, so tests can inject both.
            _fwiFirmwareImageFactoryProvider =  fwiFirmwareImageFactoryProviderOverride ?? new FwiFileFirmwareImageFactoryProvider();
            _directoryService = directoryService ?? DirectoryService.Common;

            _firmwareLoaderCache = new ConcurrentDictionary<FirmwareVersion, IFwiFirmwareLoader>();
            // A single step factory is built once here and handed to every loader this factory
            // creates.
            _fwiStepFactory = new FwiFileFirmwareLoadStepFactory(_logger, _directoryService, null);
        }

        /// <summary>
        /// Gets or sets the root directory of the firmware images.
        /// </summary>
        public string FirmwareImageRootDirectory
        {
            // The default is computed on first read as the common data path plus "FirmwareImages"
            // and then kept until TrySetFirmwareImageRootDirectory replaces it.
            get
            {
                if (_firmwareImageRootDirectory == null)
                {
                    _firmwareImageRootDirectory = _directoryService.CombinePath(_commonDataPath.GetCommonDataPath(), "FirmwareImages");
                }
                return _firmwareImageRootDirectory;
            }

            private set
            {
                _firmwareImageRootDirectory = value;
            }
        }

        /// <summary>
        /// Returns true if the root firmware image directory is successfully set.
        /// </summary>
        public bool TrySetFirmwareImageRootDirectory(string rootFirmwareDirectoryPath)
        {
            // Rejects blank paths and paths the directory service reports as missing, leaving the
            // current root and caches untouched.
            if (!string.IsNullOrWhiteSpace(rootFirmwareDirectoryPath) && _directoryService.DirectoryExists(rootFirmwareDirectoryPath))
            {
                // The comparison is plain string equality, so the same folder written differently
                // counts as a change and empties both caches.
                if (rootFirmwareDirectoryPath != FirmwareImageRootDirectory)
                {
                    // Loaders and directories found under the old root would be stale, so both
                    // caches are dropped before the new root takes effect.
                    _firmwareLoaderCache.Clear();
                    _firmwareDirectoryCache.Clear();
                    FirmwareImageRootDirectory = rootFirmwareDirectoryPath;
                }
                // Setting the same root again still reports success without clearing anything.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets all available versions in the repository.
        /// </summary>
        public async Task<IEnumerable<FirmwareVersion>> GetAvailableFirmwareVersionsAsync()
        {
            // The scan fills the cache as a side effect and throws ArgumentException if the root
            // directory is missing; versions already cached, including ones added by
            // GetSingleFirmwareLoaderAsync, stay in the result.
            await GetFirmwareLoadersAsync(FirmwareImageRootDirectory).ConfigureAwait(false);
            return _firmwareLoaderCache.Keys;
        }

        /// <summary>
        /// Returns all build options for a firmware version.
        /// </summary>
        public async Task<IEnumerable<string>> GetBuildOptionsAsync(FirmwareVersion firmwareVersion)
        {
            // The id is matched case-insensitively against the image's defined load conditions in
            // GetConditionValuesAsync.
            string conditionId = "build";
            try
            {
                IFwiFirmwareLoader buildFirmwareLoader = await GetSingleFirmwareLoaderAsync(firmwareVersion).ConfigureAwait(false);
                return await GetConditionValuesAsync(buildFirmwareLoader, conditionId).ConfigureAwait(false);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                // A version whose fwi file cannot be found reaches the caller as an
                // ArgumentException, with the file error kept as the inner exception.
                throw new ArgumentException(FormattableString.Invariant($"{firmwareVersion} not found."), fnfe);
            }
        }

        /// <summary>
        /// Returns all style options for a firmware version.
        /// </summary>
        public async Task<IEnumerable<string>> GetStyleOptionsAsync(FirmwareVersion firmwareVersion)
        {
            string conditionId = "style";
            try
            {
                IFwiFirmwareLoader styleFirmwareLoader = await GetSingleFirmwareLoaderAsync(firmwareVersion).ConfigureAwait(false);
                return await GetConditionValuesAsync(styleFirmwareLoader, conditionId).ConfigureAwait(false);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                throw new ArgumentException(FormattableString.Invariant($"{firmwareVersion} not found."), fnfe);
            }
        }

        /// <summary>
        /// Returns a firmware loader configured for the firmware version, style and build.
        /// </summary>
        public async Task<IFirmwareLoader> GetFirmwareLoaderAsync(FirmwareVersion firmwareVersion, string style, string build)
        {
            firmwareVersion.ThrowIfNull(nameof(firmwareVersion));
            style.ThrowIfNullOrWhiteSpace(nameof(style));
            build.ThrowIfNullOrWhiteSpace(nameof(build));
            // Called only so that the version's directory is resolved and cached; a missing fwi
            // file surfaces here as FileNotFoundException, not wrapped as in the option queries.
            await GetSingleFirmwareLoaderAsync(firmwareVersion).ConfigureAwait(false);
            // Each caller gets its own loader, so style and build are not shared with other callers.
            IFwiFirmwareLoader firmwareLoader = await CreateFwiFileFirmwareLoaderAsync(_firmwareDirectoryCache[firmwareVersion], CreateStepDependencies(), _fwiFirmwareImageFactoryProvider).ConfigureAwait(false);
            firmwareLoader.FirmwareLoadSharedData.Style = style;
            firmwareLoader.FirmwareLoadSharedData.Build = build;
            return firmwareLoader;
        }

        private static async Task<IEnumerable<string>> GetConditionValuesAsync(IFwiFirmwareLoader fwiFirmwareLoader, string conditionId)
        {
            // The first condition whose Id equals conditionId ignoring case is used; further
            // conditions with the same id are ignored.
            IFirmwareConditionDefiniton buildCondition = (await fwiFirmwareLoader.GetFwiFirmwareImageAsync().ConfigureAwait(false)).GetDefinedLoadConditions().FirstOrDefault(x => x.Id.Equals(conditionId, StringComparison.OrdinalIgnoreCase));
            // A missing condition yields an empty sequence rather than null, so callers can
            // enumerate the result without checks.
            return buildCondition?.Values.Select(x => x.Id) ?? Array.Empty<string>();
        }

        private async Task GetFirmwareLoadersAsync(string path)
        {
            // Checked at every recursion level, though subdirectories come from enumeration and
            // normally exist.
            if (!_directoryService.DirectoryExists(path))
            {
                throw new ArgumentException(FormattableString.Invariant($"Directory does not exist {path}."), nameof(path));
            }
            // Only direct children are listed here; depth comes from the recursive call below.
            foreach (var currentPath in _directoryService.EnumerateDirectories(path: path, pattern: null, searchSubdirectories: false))
            {
                // Only directories whose names parse as a firmware version and are not yet cached
                // are visited, so a rescan skips versions already known.
                if (FirmwareVersionExtensionMethods.TryParseFirmwareVersionFromDirectoryName(_directoryService.GetDirectoryName(currentPath), out _, out FirmwareVersion firmwareVersion) && !_firmwareLoaderCache.ContainsKey(firmwareVersion))
                {
                    // Walk the directory structure to find a candidate firmware version
                    await GetFirmwareLoadersAsync(currentPath).ConfigureAwait(false);

                    // Add the parent directory if the firmware image definition is available. 
                    string fwiFilePath = GetFwiFilePath(currentPath);
                    // A version directory without image_definition/firmware.fwi is walked into but
                    // not registered.
                    if (_directoryService.FileExists(fwiFilePath))
                    {
                        IFwiFirmwareLoader firmwareLoader = await CreateFwiFileFirmwareLoaderAsync(currentPath, CreateStepDependencies(), _fwiFirmwareImageFactoryProvider).ConfigureAwait(false);
                        // The directory is cached alongside the loader so GetFirmwareLoaderAsync
                        // can later build fresh loaders from it.
                        _firmwareDirectoryCache[firmwareVersion] = currentPath;
                        _firmwareLoaderCache.AddOrUpdate(firmwareVersion, firmwareLoader, (k, v) => firmwareLoader);
                    }
                }
            }
        }

        private string GetFwiFilePath(string firmwareDefinitionDirectory)
        {
            // The fwi definition is always expected at image_definition/firmware.fwi inside the
            // version directory.
            string judgeFileName = _directoryService.CombinePath(firmwareDefinitionDirectory, "image_definition", "firmware.fwi");
            try
            {
               // Any exception from FindEncryptedFilePath is swallowed and the unresolved path is
               // returned, so callers then decide existence with FileExists.
               return _directoryService.FindEncryptedFilePath(judgeFileName);
            }
            catch
            {
                return judgeFileName;
            }
        }

        private async Task<IFwiFirmwareLoader> GetSingleFirmwareLoaderAsync(FirmwareVersion firmwareVersion)
        {
            IFwiFirmwareLoader firmwareLoader = null;
            // Cache hit returns the same loader instance every time; GetFirmwareLoaderAsync
            // creates its own loader from the cached directory instead of using this one.
            if (_firmwareLoaderCache.ContainsKey(firmwareVersion))
            {
                // A cache hit returns the shared loader without touching the file system.
                firmwareLoader = _firmwareLoaderCache[firmwareVersion];
            }
            else
            {
                // The expected layout is a directory named after the version directly under the
                // root.
                string fwDir = firmwareVersion.GetFirmwareDirectoryName(true);
                string fwDirPath = _directoryService.CombinePath(FirmwareImageRootDirectory, fwDir);
                
                if (!_directoryService.DirectoryExists(fwDirPath))
                {
                    // Fallback layout: the version directory nested in a parent named after fwDir
                    // cut before the last underscore, also dropping the character ahead of it; for
                    // "abc_d" the index is 3 and the parent is "ab". With no underscore the index
                    // is -1 and Substring throws.
                    int index = fwDir.LastIndexOf("_", StringComparison.Ordinal);
                    var deprecatedFwPath = fwDir.Substring(0, index - 1);
                    fwDirPath = _directoryService.CombinePath(FirmwareImageRootDirectory, deprecatedFwPath, fwDir);
                }
                
                string fwiPath = GetFwiFilePath(fwDirPath);

                // Only a version whose fwi file exists is cached; otherwise nothing is recorded
                // and the lookup is retried on the next call.
                if (_directoryService.FileExists(fwiPath))
                {
                    firmwareLoader = await CreateFwiFileFirmwareLoaderAsync(fwDirPath, CreateStepDependencies(), _fwiFirmwareImageFactoryProvider).ConfigureAwait(false);
                    _firmwareDirectoryCache[firmwareVersion] = fwDirPath;
                    _firmwareLoaderCache.AddOrUpdate(firmwareVersion, firmwareLoader, (k, v) => firmwareLoader);
                }
                else
                {
                    throw new System.IO.FileNotFoundException("Unable to find firmware.", fwiPath);
                }
            }
            return firmwareLoader;
        }

        private Task<IFwiFirmwareLoader> CreateFwiFileFirmwareLoaderAsync(string fwiFilePath, ICollection<object> dependencies, IFwiFirmwareImageFactoryProvider fwiFirmwareImageFactoryProvider)
        {
            fwiFilePath.ThrowIfNullOrWhiteSpace(nameof(fwiFilePath));
            fwiFirmwareImageFactoryProvider.ThrowIfNull(nameof(fwiFirmwareImageFactoryProvider));
            dependencies.ThrowIfNull(nameof(dependencies));

            // The parameter holds a version directory, not a file path; the provider turns it into
            // the image factory the loader reads from.
            var factory = fwiFirmwareImageFactoryProvider.GetFwiFirmwareImageFactory(fwiFilePath, _directoryService);
            var stepCreationContext = new LoadFirmwareStepCreationContext(dependencies);
            // Each loader gets its own shared data holding the protocol, so style and build set on
            // one loader do not affect another.
            var sharedData = new FirmwareLoadSharedData();
            sharedData.ActiveProtocolInstance = _firmwareProtocol;
            // No asynchronous work happens; the loader is wrapped in a completed task.
            return Task.FromResult((IFwiFirmwareLoader)new FwiFileFirmwareLoader(factory, _logger, stepCreationContext, sharedData, _fwiStepFactory));
        }

        private ICollection<object> CreateStepDependencies()
        {
            // The list is built on first use and the same instance is then passed to every
            // loader's step creation context.
            if (_stepDependencies == null)
            {
                _stepDependencies = new List<object>();
                _stepDependencies.Add(_metadataProvider);
                _stepDependencies.Add(_commonDataPath);
                _stepDependencies.Add(_logger);
            }
            return _stepDependencies;
        }

        private readonly IDirectoryService _directoryService;
        private readonly IFwiFirmwareImageFactoryProvider _fwiFirmwareImageFactoryProvider;
        private readonly IProtocol _firmwareProtocol;
        private readonly ICategorizedLogger _logger;
        private readonly IFwiStepFactory _fwiStepFactory;
        private readonly ILogicalFirmwareMetadataProvider _metadataProvider;
        /// <summary>
        /// Lazily filled by CreateStepDependencies with the metadata provider, common data path and
        /// logger, in that order.
        /// </summary>
        private ICollection<object> _stepDependencies = null;
        /// <summary>
        /// Keyed by version; holds one reusable loader per version, used for style and build
        /// queries and for listing available versions.
        /// </summary>
        private ConcurrentDictionary<FirmwareVersion, IFwiFirmwareLoader> _firmwareLoaderCache;
        /// <summary>
        /// Maps each cached version to the directory its loader was built from; written in the same
        /// places as the loader cache.
        /// </summary>
        private readonly ConcurrentDictionary<FirmwareVersion, string> _firmwareDirectoryCache = new ConcurrentDictionary<FirmwareVersion, string>();
        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;
        /// <summary>
        /// Null until first read or successful TrySetFirmwareImageRootDirectory; the getter fills
        /// it on demand.
        /// </summary>
        private string _firmwareImageRootDirectory;
    }
}
