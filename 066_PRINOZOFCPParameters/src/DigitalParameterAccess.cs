/*
 * Gives callers read and write access to device parameters, converting between the names callers
 * use and the raw firmware parameters through a pluggable value translator. Reads normalize the
 * requested names, evaluate them into parameter keys, and take cacheable values from an optional
 * persistent cache before projecting the rest from the buffer manager; the raw results are then
 * deserialized back into caller names. Writes are serialized into raw values and staged in the
 * buffer manager, with cacheable values held aside until CommitWrites succeeds, when they are
 * copied into the persistent cache after an application timestamp is written. The static Create
 * method builds the whole graph from a protocol, and most synchronous entry points serialize
 * device traffic through one shared lock.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterExpressions;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Parameters.ParameterProjection;
using PRINOZO.FCP.Parameters.Translators;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable RS0030 // Do not used banned APIs
namespace PRINOZO.FCP.Parameters
{
    /// <summary>
    /// Central access object; it holds the parameter map, definitions, buffer manager and
    /// translator, and every public read, write, limit and default query goes through the same name
    /// translation.
    /// </summary>
    public class DigitalParameterAccess : IDigitalParameterAccessAndConfiguration
    {
        /// <summary>
        /// Lazily built set of caller-facing simple names once custom translations are set; it is
        /// built once and then reused.
        /// </summary>
        private HashSet<ParameterIdentifier> _simpleNames;
        /// <summary>
        /// Translator that maps between caller names and raw firmware names; it stays null until
        /// Create assigns it, and many methods call it without a null check.
        /// </summary>
        private IInstrumentValueTranslator _customTranslations;

        /// <summary>
        /// Subscriptions are forwarded to the definition storage, which must implement
        /// IParameterValueIsOutOfRangeNotifier or the cast throws InvalidCastException on add or
        /// remove.
        /// </summary>
        public event EventHandler<ParameterValueIsOutOfRangeEventArgs> ParameterValueIsOutOfRange
        {
            add => ((IParameterValueIsOutOfRangeNotifier)Definitions).ParameterValueIsOutOfRange += value;
            remove => ((IParameterValueIsOutOfRangeNotifier)Definitions).ParameterValueIsOutOfRange -= value;
        }

        /// <summary>
        /// Raw simple names, cached only while no translator is set; SimpleNames drops this set
        /// once a translator is present.
        /// </summary>
        private HashSet<ParameterIdentifier> _pretranslationNames;

        private readonly IParameterProjectionProvider _parameterProjectionProvider;
        private readonly ParameterExpressionEvaluator _parameterExpressionEvaluator;

        /// <summary>
        /// Created on first use of PersistentParameterCache; stays null when no factory was given.
        /// </summary>
        private ISelfInvalidatingParameterCache _persistentParameterCache;
        /// <summary>
        /// Null disables persistent caching entirely; instances built by Create pass null.
        /// </summary>
        private readonly IPersistentParameterCacheFactory _persistentParameterCacheFactory;

        /// <summary>
        /// Lazily creates the persistent cache on first access and, in the same step, seeds the
        /// buffer manager with every stored value, so later reads of those parameters do not reach
        /// the device.
        /// </summary>
        private ISelfInvalidatingParameterCache PersistentParameterCache
        {
            get
            {
                if (_persistentParameterCache == null)
                {
                    // The cache gets a reader that bypasses the persistent cache, so when the
                    // cache reads from the device it never calls back into itself.
                    _persistentParameterCache = _persistentParameterCacheFactory.Create(ReadRawValuesWithoutPersistentCaching);

                    // Stored values are keyed by identifier; each is mapped to its mirrored pair
                    // so that both halves of a mirrored parameter are seeded.
                    var preloadParameters = _persistentParameterCache.GetAllParameterValues()
                                                                     .Select(kvp => new KeyValuePair<MirroredParameterPair, object>(ParameterMap[kvp.Key], kvp.Value))
                                                                     .ToList();

                    BufferManagerProtected.OverrideDeviceValues(preloadParameters);
                }

                return _persistentParameterCache;
            }
        }

        /// <summary>
        /// Caching depends only on whether a factory was supplied, never on whether the cache has
        /// been created yet.
        /// </summary>
        private bool IsCachingEnabled => _persistentParameterCacheFactory != null;
        /// <summary>
        /// Checking this instead of the property avoids triggering lazy creation and the preload it
        /// performs.
        /// </summary>
        private bool IsCacheInitialized => _persistentParameterCache != null;
        public IDigitalParameterAccessConfiguration Configuration { get; }

        /// <summary>
        /// Assigned by Create; instances built through the constructor must have it set before
        /// QuantizeValues, GetQuantumValues or IsParameterQuantizable are called.
        /// </summary>
        public IDigitalParameterValuesQuantizer Quantizer;

        public IInstrumentValueTranslator CustomTranslations
        {
            get => _customTranslations;
            // The setter keeps the configuration object and this instance pointing at the same
            // translator.
            set
            {
                Configuration.CustomTranslations = value;
                _customTranslations = value;
            }
        }

        /// <summary>
        /// Maps between parameter identifiers, single parameter keys and mirrored
        /// volatile/non-volatile pairs.
        /// </summary>
        protected IParameterMap ParameterMap;
        protected IParameterDefinitionStorage Definitions { get; }
        protected ICategorizedLogger Logger { get; }

        /// <summary>
        /// Shared buffer of device memory; callers that only buffer or discard data lock on this
        /// object rather than on _commLock.
        /// </summary>
        protected IBufferManager BufferManagerProtected;

        /// <summary>
        /// Returns raw simple names when no translator is set, otherwise the translator's
        /// denormalized view of them. Both results are memoized, and switching to the translated
        /// branch discards the raw set.
        /// </summary>
        private HashSet<ParameterIdentifier> SimpleNames
        {
            get
            {
                if (CustomTranslations == null)
                {
                    return _pretranslationNames ?? (_pretranslationNames = ParameterMap.AllSimpleParameterNames.ToHashSet());
                }

                _pretranslationNames = null;
                return _simpleNames ?? (_simpleNames = CustomTranslations.DenormalizeParameters(ParameterMap.AllSimpleParameterNames).ToHashSet());
            }
        }

        // Cacheable parameters are written to the device, but the parsed value is placed
        // into the cache for subsequent reads, rather than re-reading from the device. The value in the cache
        // is used until the device is reset.
        // These get set when writes are committed, since parameters are not considered
        // valid until written to the device AND confirmed to apply successfully.
        private readonly DigitalInstrumentValues _pendingCacheableRawValues = new DigitalInstrumentValues();

        // All calls to protocol via this class should be wrapped with a lock on _commLock.
        // This guarantees that hold times are kept to a minimum in the protocol layer.
        // This is needed in scenarios where, say, a UI polls multiple parameters asynchronously,
        // leading to bursts of small writes to the device that could interleave, leading to errors.
        // It is also required when UI components read many parameters asynchrously, normally not in bursts,
        // to avoid reading the same parameters multiple times if they happen to be on opposite sides of a
        // volatile/nonvolatile interleave region.
        private readonly object _commLock = new object();

        /// <summary>
        /// Every dependency except the cache factory is required and throws when null; a null
        /// factory turns off all persistent caching paths.
        /// </summary>
        public DigitalParameterAccess(
            IDigitalParameterAccessConfiguration configuration,
            IParameterMap parameterMap,
            ParameterExpressionEvaluator parameterExpressionEvaluator,
            IBufferManager bufferManager,
            IParameterProjectionProvider parameterProjectionProvider,
            IParameterDefinitionStorage definitionStorage,
            ICategorizedLogger logger,
            IPersistentParameterCacheFactory persistentParameterCacheFactory)
        {
            Logger = logger.ThrowIfNull(nameof(logger));
            ParameterMap = parameterMap.ThrowIfNull(nameof(parameterMap));
            Configuration = configuration.ThrowIfNull(nameof(configuration));
            Definitions = definitionStorage.ThrowIfNull(nameof(definitionStorage));
            BufferManagerProtected = bufferManager.ThrowIfNull(nameof(bufferManager));
            _parameterProjectionProvider = parameterProjectionProvider.ThrowIfNull(nameof(parameterProjectionProvider));
            _parameterExpressionEvaluator = parameterExpressionEvaluator.ThrowIfNull(nameof(parameterExpressionEvaluator));
            _persistentParameterCacheFactory = persistentParameterCacheFactory;
        }

        /// <summary>
        /// Builds a fully wired instance: it resolves the firmware configuration, loads
        /// definitions, creates the parameter map, buffer manager and projection provider, then
        /// adds the translator and quantizer, which both need a working instance.
        /// </summary>
        public static DigitalParameterAccess Create(
            IProtocol protocol,
            IFirmwareMetadataProvider firmwareMetadataProvider,
            IParameterNameResolver parameterNameResolver,
            ICategorizedLogger logger,
            ComponentFactory<InstrumentValueTranslatorCreationContext> valueTranslatorFactory,
            ComponentFactory<ParameterMapCreationContext> parameterMapFactory,
            IParameterNameConflictResolver parameterNameConflictResolver = null,
            IApplicationCache applicationCache = null,
            IDigitalParameterValuesQuantizer quantizer = null,
            string useCaseName = "DPA",
            bool useParameterDefinitionCache = false,
            FirmwareConfigurationVersion firmwareConfigVersion = null)
        {
            logger.ThrowIfNull(nameof(logger));
            protocol.ThrowIfNull(nameof(protocol));
            parameterMapFactory.ThrowIfNull(nameof(parameterMapFactory));
            parameterNameResolver.ThrowIfNull(nameof(parameterNameResolver));
            valueTranslatorFactory.ThrowIfNull(nameof(valueTranslatorFactory));
            firmwareMetadataProvider.ThrowIfNull(nameof(firmwareMetadataProvider));

            // An explicit firmware configuration version wins; otherwise it is queried from the
            // device, through the fitting compatibility service on Piccolo protocols and through
            // the firmware configuration command on any other protocol, blocking until the answer
            // arrives.
            var firmwareConfiguration = firmwareConfigVersion
                                     ?? (protocol is IPiccoloProtocol piccoloProtocol
                                             ? piccoloProtocol.Services.Programming.Device.GetFittingCompatibilityV1.GetFittingCompatibilityAsync(false).AwaitSynchronously()
                                             : protocol.GetComponent<IFirmwareConfigurationCommand>().GetFirmwareConfigurationVersion(false));

            var definitions = new ParameterDefinitionStorage(firmwareMetadataProvider,
                                                             firmwareConfiguration,
                                                             logger,
                                                             applicationCache ?? ApplicationCache.Common,
                                                             useCaseName,
                                                             useParameterDefinitionCache);

            // When no resolver is supplied, name conflicts are tried against the Morse and Faraday
            // dual-image resolvers in prefix mode and then against the fully qualified resolver,
            // in that order.
            parameterNameConflictResolver = parameterNameConflictResolver ??
                                      new CompositeParameterNameConflictResolver(
                                          new MorseDualImageConflictResolver(protocol, definitions, DualImageConflictResolverBase.Mode.Prefix),
                                          new FaradayDualImageConflictResolver(protocol, definitions, DualImageConflictResolverBase.Mode.Prefix),
                                          FullyQualifiedParameterNameConflictResolver.Common);

            var parameterMapCreationContext = new ParameterMapCreationContext(definitions,
                                                                              parameterNameResolver,
                                                                              logger.ParentLogger,
                                                                              parameterNameConflictResolver);

            var parameterMap = (IParameterMap)parameterMapFactory.CreateComponent(parameterMapCreationContext);

            var parameterExpressionEvaluator = new ParameterExpressionEvaluator(parameterMap);
            // The range-reading buffer manager is shared by the projection provider and the
            // translator factory, so translator commit hooks and reads see the same buffer.
            var bufferManager = new RangeReadingBufferManager(definitions, protocol, logger);
            var parameterProjectionProvider = new ParameterProjectionProvider(bufferManager, parameterMap);

            var configuration = new DigitalParameterAccessConfiguration(protocol,
                                                                        firmwareMetadataProvider,
                                                                        parameterNameResolver,
                                                                        valueTranslatorFactory,
                                                                        parameterMapFactory,
                                                                        parameterNameConflictResolver);

            // .CreateCustomTranslations below needs to be able to read from the device,
            // so create an instance with default translations before configuring the
            // CustomTranslations (IInstrumentValueTranslator) member.
            var parameterAccess = new DigitalParameterAccess(configuration,
                                                             parameterMap,
                                                             parameterExpressionEvaluator,
                                                             bufferManager,
                                                             parameterProjectionProvider,
                                                             definitions,
                                                             logger,
                                                             null);

            // At this point CustomTranslations is still null, so anything the factory reads
            // through parameterAccess must not depend on translation.
            var customTranslations = CreateCustomTranslations(protocol, logger, parameterAccess, bufferManager, valueTranslatorFactory, firmwareConfiguration);
            parameterAccess.CustomTranslations = customTranslations;

            // The default quantizer reads current values through this instance, verifying them and
            // preferring the volatile half. The lambda captures parameterAccess, so it reads with
            // whatever translator is set when it runs.
            parameterAccess.Quantizer = quantizer ?? new DigitalParameterValuesQuantizer(parameterMap, customTranslations, definitions,
                parameterIds => parameterAccess.ReadValues(parameterIds, verify: true, preferVolatileWhenAvailable: true));

            return parameterAccess;
        }

        /// <summary>
        /// Builds the translator through the component factory, giving it the protocol, the access
        /// object it may read from, the firmware configuration and a hook for buffer commits.
        /// </summary>
        public static IInstrumentValueTranslator CreateCustomTranslations(
            IProtocol protocol,
            ICategorizedLogger logger,
            DigitalParameterAccess parameterAccess,
            RangeReadingBufferManager bufferManager,
            ComponentFactory<InstrumentValueTranslatorCreationContext> valueTranslatorFactory,
            FirmwareConfigurationVersion firmwareConfigurationVersion
        )
        {
            // Lets translators subscribe to the buffer manager's Committed event without receiving
            // the buffer manager itself.
            void OnBufferCommit(EventHandler onCommit)
            {
                bufferManager.Committed += onCommit;
            }

            // Structure translators receive the access object and a flag telling them whether the
            // protocol is Piccolo.
            var structureTranslatorDiscoveryContext = new CustomStructureTranslatorDiscoveryContext(
                parameterAccess,
                protocol is IPiccoloProtocol
            );
            var translatorFactoryContext = new InstrumentValueTranslatorCreationContext(
                new CustomTranslatorDiscoveryContext(protocol,
                                                     parameterAccess as IContainsParameterName,
                                                     firmwareConfigurationVersion,
                                                     OnBufferCommit),
                structureTranslatorDiscoveryContext,
                logger);

            return (IInstrumentValueTranslator)valueTranslatorFactory.CreateComponent(translatorFactoryContext);
        }

        /// <summary>
        /// This member is used to consolidate the different ways of reading values i.e. return values by ParameterExpression, Memory, Name.
        /// </summary>
        private async Task<DigitalInstrumentValues> ReadValuesAsync(
            ParameterExpression parameterExpression,
            bool verify,
            bool forceRead,
            ISet<ParameterIdentifier> parametersToIncludeOverride = null)
        {
            // A forced read or a disabled cache skips the cache lookup entirely and reads straight
            // through.
            if (forceRead || !IsCachingEnabled)
            {
                return await ReadValuesFromParameterExpressionAsync(parameterExpression, verify, forceRead, parametersToIncludeOverride).ConfigureAwait(false);
            }

            // Evaluating the expression gives raw parameter keys; each is paired with its mapped
            // identifier, and the pairs are split by whether the cache accepts that identifier.
            var parameterKeys = _parameterExpressionEvaluator.Evaluate(parameterExpression);
            var cache = PersistentParameterCache;
            var grouping = parameterKeys.Select(pKey => (pKey, ParameterMap[pKey])).GroupByBool(parameter => cache.IsCacheable(parameter.Item2));
            // Despite its name, this holds the cacheable keys, which are looked up in the cache
            // first; the non-cacheable keys always go to the device.
            var readFromDevice = grouping.TrueItems;

            // Recover cacheable values that had been read before
            var parameterKeysToReadFromDevice = grouping.FalseItems.SelectToList(parameter => parameter.pKey);
            var untranslatedResults = new DigitalInstrumentValues(parameterKeys.Count);

            // Example: keys A and B are cacheable and C is not. A is found in the cache and copied
            // into the results, B misses and joins C in the device read, and after the read B's
            // value is written to the cache.
            foreach (var (keyToReadFromDevice, mapID) in readFromDevice)
            {
                if (cache.TryGetParameterValue(mapID, out var value))
                {
                    untranslatedResults[mapID] = value;
                }
                else
                {
                    parameterKeysToReadFromDevice.Add(keyToReadFromDevice);
                }
            }

            // Read values from device, plus additional non-cacheable values
            if (parameterKeysToReadFromDevice.Any())
            {
                var projectedValues =
                    await _parameterProjectionProvider.ProjectValuesAsync(parameterKeysToReadFromDevice, verify, false).ConfigureAwait(false);
                // Only cacheable values from the device read are written back; non-cacheable
                // values go to the results alone.
                var cacheableValues = projectedValues.Where(kvp => cache.IsCacheable(kvp.Key));

                if (cacheableValues.Any())
                {
                    cache.Update(new DigitalInstrumentValues(cacheableValues));
                }

                untranslatedResults.AddRange(projectedValues);
            }

            // Convert values
            return CustomTranslations.DeserializeCustomParameters(untranslatedResults, parametersToIncludeOverride);
        }

        /// <summary>
        /// Direct device path used for forced reads or when caching is off; it still refreshes the
        /// cache with what it read when the cache already exists.
        /// </summary>
        private async Task<DigitalInstrumentValues> ReadValuesFromParameterExpressionAsync(
            ParameterExpression parameterExpression,
            bool verify,
            bool forceRead,
            ISet<ParameterIdentifier> parametersToIncludeOverride = null)
        {
            var untranslatedResults = await ReadRawValuesAsync(parameterExpression, verify, forceRead).ConfigureAwait(false);

            // The cache is only updated when already created, so a forced read never triggers the
            // lazy creation and preload.
            if (IsCachingEnabled && IsCacheInitialized)
            {
                var cacheableValuesToWrite = untranslatedResults.Where(
                    kvp => PersistentParameterCache.IsCacheable(kvp.Key) && !PersistentParameterCache.TimestampParameters.Contains(kvp.Key));

                if (cacheableValuesToWrite.Any())
                {
                    PersistentParameterCache.Update(new DigitalInstrumentValues(cacheableValuesToWrite));
                }
            }

            return CustomTranslations.DeserializeCustomParameters(untranslatedResults, parametersToIncludeOverride);
        }

        /// <summary>
        /// Evaluates the expression to keys and projects them from the buffer manager, with no
        /// cache or translation involved.
        /// </summary>
        private Task<DigitalInstrumentValues> ReadRawValuesAsync(
            ParameterExpression parameterExpression,
            bool verify,
            bool forceRead)
        {
            var parameterKeys = _parameterExpressionEvaluator.Evaluate(parameterExpression);
            return _parameterProjectionProvider.ProjectValuesAsync(parameterKeys, verify, forceRead);
        }

        /// <summary>
        /// Reader callback handed to the persistent cache factory. It takes _commLock itself,
        /// verifies reads, prefers the volatile half and returns untranslated values.
        /// </summary>
        private DigitalInstrumentValues ReadRawValuesWithoutPersistentCaching(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            lock (_commLock)
            {
                var parameterExpression = ParameterExpression.ByName(parameterIdentifiers, true);
                return ReadRawValuesAsync(parameterExpression, true, false).AwaitSynchronously();
            }
        }

        /// <summary>
        /// Reads every parameter through the cached path; the read is verified by default, and the
        /// volatile half is preferred where mirrored.
        /// </summary>
        public DigitalInstrumentValues ReadValues(bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            lock (_commLock)
            {
                var expression = ParameterExpression.All(preferVolatileWhenAvailable);

                return ReadValuesAsync(expression, verify, false).AwaitSynchronously();
            }
        }

        public DigitalInstrumentValues ReadValues(ParameterIdentifier parameterId, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            // lock is reentrant, so taking _commLock again inside the collection overload on the
            // same thread does not deadlock.
            lock (_commLock)
            {
                return ReadValues(new[] { parameterId }, verify, preferVolatileWhenAvailable);
            }
        }

        /// <summary>
        /// Reads all parameters of one memory index through the cached path, without an include set
        /// for the translator.
        /// </summary>
        public DigitalInstrumentValues ReadValuesForMemory(int memoryIndex, bool verify = true)
        {
            lock (_commLock)
            {
                var expression = ParameterExpression.ByMemory(memoryIndex);

                return ReadValuesAsync(expression, verify, false).AwaitSynchronously();
            }
        }

        /// <summary>
        /// Reads one memory bank; the identifiers of every key in the bank form the include set, so
        /// the translator only returns parameters from that bank.
        /// </summary>
        public DigitalInstrumentValues ReadValuesForMemoryBank(MemoryIdentifier memoryIdentifier, bool verify = true)
        {
            lock (_commLock)
            {
                var filteredParametersToInclude = new HashSet<ParameterIdentifier>();
                var expression = ParameterExpression.ByMemoryBank(memoryIdentifier);
                var keysMatchingMemoryType = _parameterExpressionEvaluator.Evaluate(expression);
                foreach (var pKey in keysMatchingMemoryType)
                {
                    filteredParametersToInclude.Add(ParameterMap[pKey]);
                }

                return ReadValuesAsync(expression, verify, false, filteredParametersToInclude).AwaitSynchronously();
            }
        }

        public DigitalInstrumentValues ReadValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            lock (_commLock)
            {
                return ReadValuesAsync(parameterIdentifiers, verify, preferVolatileWhenAvailable).AwaitSynchronously();
            }
        }

        /// <summary>
        /// Asynchronous read that does not take _commLock. Duplicates collapse in the set, names
        /// are normalized to raw identifiers for the device read, and the original set goes to the
        /// translator for output.
        /// </summary>
        public Task<DigitalInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            var parametersToInclude = new HashSet<ParameterIdentifier>(parameterIdentifiers);

            var normalizedExpression = ParameterExpression.ByName(CustomTranslations.NormalizeParameters(parametersToInclude), preferVolatileWhenAvailable);

            return ReadValuesAsync(normalizedExpression, verify, false, parametersToInclude);
        }

        /// <summary>
        /// This forces a full read.
        /// </summary>
        /// <param name="parameterIdentifiers"></param>
        /// <param name="verify"></param>
        /// <param name="preferVolatileWhenAvailable"></param>
        /// <returns></returns>
        public DigitalInstrumentValues RefreshCachedValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            lock (_commLock)
            {
                return RefreshCachedValuesAsync(parameterIdentifiers.AsReadOnlyList(), verify, preferVolatileWhenAvailable).AwaitSynchronously();
            }
        }

        /// <summary>
        /// This forces a full read.
        /// </summary>
        /// <param name="parameterIdentifiers"></param>
        /// <param name="verify"></param>
        /// <param name="preferVolatileWhenAvailable"></param>
        public Task<DigitalInstrumentValues> RefreshCachedValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true,
            bool preferVolatileWhenAvailable = true)
        {
            lock (_commLock)
            {
                // Unlike ReadValuesAsync, no include set is passed, so the translator output is
                // not limited to the requested identifiers.
                var normalizedExpression = ParameterExpression.ByName(CustomTranslations.NormalizeParameters(parameterIdentifiers), preferVolatileWhenAvailable);

                return ReadValuesAsync(normalizedExpression, verify, true);
            }
        }

        /// <summary>
        /// Buffers the values without sending them; nothing reaches the device until CommitWrites.
        /// Cacheable values are staged in _pendingCacheableRawValues when caching is enabled.
        /// </summary>
        public void WriteValues(DigitalInstrumentValues instrumentValues,
                                MirroredParameterOption mirroredParameterOption = MirroredParameterOption.MirrorToBothWhenAvailable,
                                bool throwOnReadOnly = true)
        {
            // Note: We're reading parameters that we're about to write. This might lead to an issue
            // with reading values that are immediately overwritten, and is less efficient than
            // retrieving only those parameters that are needed by the custom translations.
            var translatedParameters = CustomTranslations.SerializeCustomParameters(instrumentValues, parameterIds => ReadValues(parameterIds, verify: true, preferVolatileWhenAvailable: true));

            // The read-only check runs on the raw identifiers produced by serialization.
            // IsReadOnly returns false for any identifier that Contains rejects, so such keys pass
            // this check.
            if (throwOnReadOnly)
            {
                var firstReadOnly = translatedParameters.Keys.FirstOrDefault(IsReadOnly);
                // ParameterIdentifier appears to be a value type; FirstOrDefault yields a default
                // instance with a null Name when nothing is read-only.
                if (firstReadOnly.Name != null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                                                                      "Cannot write to read-only parameter: {0}",
                                                                      firstReadOnly.Name));
                }
            }

            if (mirroredParameterOption == MirroredParameterOption.MirrorToBothWhenAvailable)
            {
                // Each identifier maps to its mirrored pair, so the buffer manager writes both the
                // volatile and non-volatile halves where both exist.
                var parameterData = translatedParameters.Select(kvp => new KeyValuePair<MirroredParameterPair, object>(ParameterMap[kvp.Key], kvp.Value)).ToList();
                lock (BufferManagerProtected)
                {
                    BufferManagerProtected.WriteValues(parameterData);
                }

                // Staged values only enter the persistent cache after a successful commit;
                // Rollback discards them.
                if (IsCachingEnabled)
                {
                    foreach (var kvp in translatedParameters.Where(kvp => PersistentParameterCache.IsCacheable(kvp.Key)))
                    {
                        _pendingCacheableRawValues[kvp.Key] = kvp.Value;
                    }
                }
            }
            else
            {
                // We need to discard half of the mirrored parameters before writing, and remember
                // to write the correct half in case we're on a PPIO where we get a drift error if we don't.
                var writableParameters = DiscardHalfOfEachMirroredParameter(translatedParameters, mirroredParameterOption);
                // The sequence is lazy, so an invalid option throws InvalidEnumArgumentException
                // inside the buffer manager's WriteValues while the lock is held.
                lock (BufferManagerProtected)
                {
                    BufferManagerProtected.WriteValues(writableParameters);
                }

                // The Where is deferred, so the cache is only touched when the loop below runs,
                // that is, when caching is enabled.
                var cacheableParameters = translatedParameters.Where(kvp => PersistentParameterCache.IsCacheable(kvp.Key));
                if (IsCachingEnabled)
                {
                    foreach (var kvp in cacheableParameters)
                    {
                        // Mirrored parameters written only to their volatile half are not staged.
                        // Non-mirrored parameters, and mirrored ones written to the non-volatile
                        // half, are staged.
                        if (ParameterMap[kvp.Key].IsMirrored && mirroredParameterOption == MirroredParameterOption.PreferVolatileWhenAvailable)
                        {
                            continue;
                        }

                        _pendingCacheableRawValues[kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        public void CommitWrites(bool verify = true)
        {
            lock (_commLock)
            {
                CommitWritesAsync(verify).AwaitSynchronously();
            }
        }

        /// <summary>
        /// Commits buffered writes. When cacheable values are pending, an application timestamp is
        /// buffered first so it is committed together with them, and the cache is updated only
        /// after the commit returns.
        /// </summary>
        public async Task CommitWritesAsync(bool verify = true)
        {
            if (IsCachingEnabled && _pendingCacheableRawValues.Count > 0)
            {
                // Before committing writes that contain cacheable parameters, we write an Application_Timestamp.
                // This is used when the app starts up and is reading values to see if a reset took place,
                // invalidating the cached values.
                var applicationTimestampValue = new DigitalInstrumentValues
                {
                    [PersistentParameterCache.ApplicationTimestampParameter] = DateTimeOffset.UtcNow
                };

                // The timestamp goes through the normal write path, so it is serialized and
                // mirrored to both halves like any other value.
                WriteValues(applicationTimestampValue, MirroredParameterOption.MirrorToBothWhenAvailable);

                await BufferManagerProtected.CommitWritesAsync(verify).ConfigureAwait(false);

                // If the commit throws, this step is never reached and the staged values stay
                // pending until the next commit or a Rollback.
                PersistentParameterCache.Update(_pendingCacheableRawValues);
                _pendingCacheableRawValues.Clear();
            }
            else
            {
                await BufferManagerProtected.CommitWritesAsync(verify).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Discards buffered writes and, when caching is enabled, the cacheable values staged for
        /// the cache.
        /// </summary>
        public void Rollback()
        {
            lock (BufferManagerProtected)
            {
                BufferManagerProtected.Rollback();
            }

            if (IsCachingEnabled)
            {
                _pendingCacheableRawValues.Clear();
            }
        }

        /// <summary>
        /// Iterator method: it runs only when enumerated, picking the volatile or non-volatile key
        /// of each pair. Any other option, including MirrorToBothWhenAvailable, throws on first
        /// enumeration.
        /// </summary>
        private IEnumerable<KeyValuePair<ParameterKey, object>> DiscardHalfOfEachMirroredParameter(IEnumerable<KeyValuePair<ParameterIdentifier, object>> parameterData, MirroredParameterOption option)
        {
            switch (option)
            {
                case MirroredParameterOption.PreferVolatileWhenAvailable:
                {
                    foreach (var kvp in parameterData)
                    {
                        yield return new KeyValuePair<ParameterKey, object>(ParameterMap[kvp.Key].PreferVolatile, kvp.Value);
                    }
                }
                    break;
                case MirroredParameterOption.PreferNonVolatileWhenAvailable:
                {
                    foreach (var kvp in parameterData)
                    {
                        yield return new KeyValuePair<ParameterKey, object>(ParameterMap[kvp.Key].PreferNonVolatile, kvp.Value);
                    }
                }
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(option), (int)option, typeof(MirroredParameterOption));
            }
        }

        /// <summary>
        /// Membership is checked against SimpleNames, so it uses translated names once a translator
        /// is set and raw names before that.
        /// </summary>
        public bool Contains(ParameterIdentifier parameterId)
        {
            return SimpleNames.Contains(parameterId);
        }

        // Hot property; called once per simple parameter.
        public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames => SimpleNames;

        /// <summary>
        /// Requires the definition storage to also implement IAvailablePresetIndicesProvider, or
        /// the cast throws.
        /// </summary>
        public IReadOnlyList<int> AvailablePresetIndices => ((IAvailablePresetIndicesProvider)Definitions).AvailablePresetIndices;

        /// <summary>
        /// Names unknown to Contains are reported as writable. A known name is normalized to its
        /// raw parameters and counts as read-only if any of them is read-only on the non-volatile
        /// half.
        /// </summary>
        public bool IsReadOnly(ParameterIdentifier parameterName)
        {
            if (!Contains(parameterName))
            {
                return false;
            }

            IEnumerable<ParameterIdentifier> denormalizedNames = new[] { parameterName };
            if (CustomTranslations != null)
            {
                denormalizedNames = CustomTranslations.NormalizeParameters(denormalizedNames);
            }

            return denormalizedNames.Any(id => Definitions.IsReadOnly(ParameterMap[id].PreferNonVolatile));
        }

        /// <summary>
        /// We can never know if the values changed, so we need to reload them as we use them.
        /// </summary>
        public void InvalidateCachedVolatileMemory()
        {
            lock (BufferManagerProtected)
            {
                BufferManagerProtected.InvalidateCachedVolatileMemory();
            }
        }

        /// <summary>
        /// Minimum, maximum and default lookups share TryGetMemberValue and differ only in which
        /// definition table they query.
        /// </summary>
        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return TryGetMemberValue(parameterName, parameterKey => Definitions.GetMinValuesFor(parameterKey), out value);
        }

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return TryGetMemberValue(parameterName, parameterKey => Definitions.GetMaxValuesFor(parameterKey), out value);
        }

        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return TryGetMemberValue(parameterName, parameterKey => Definitions.GetDefaultValuesFor(parameterKey), out value);
        }

        /// <summary>
        /// A translator override wins when it returns a value; otherwise the count comes from the
        /// definition of the parameter's non-volatile key.
        /// </summary>
        public int ElementCount(ParameterIdentifier parameterName) => CustomTranslations?.OverrideElementCount(parameterName)
            ?? Definitions.ElementCountFor(ParameterMap[parameterName].PreferNonVolatile);

        /// <summary>
        /// Defaults come from the definition storage, never from the device. Names are normalized,
        /// mapped to non-volatile keys, mapped back to identifiers and then deserialized with the
        /// original set as the include filter.
        /// </summary>
        public DigitalInstrumentValues GetDefaultValuesFor(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            // Defaults are built by calling CustomTranslations directly, so this method needs the
            // translator to be set.
            var parametersToInclude = new HashSet<ParameterIdentifier>(parameterIdentifiers);

            var expression = CustomTranslations.NormalizeParameters(parametersToInclude)
                                               .Select(p => ParameterMap[p].PreferNonVolatile);

            var untranslatedResults = new DigitalInstrumentValues(Definitions.GetDefaultValuesFor(expression)
                                                                             .Select(kvp => new KeyValuePair<ParameterIdentifier, object>(ParameterMap[kvp.Key], kvp.Value)));

            return CustomTranslations.DeserializeCustomParameters(untranslatedResults, parametersToInclude);
        }

        /// <summary>
        /// Quantization calls delegate to Quantizer with no null check.
        /// </summary>
        public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues) => Quantizer.QuantizeValues(parameterValues);
        public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers) => Quantizer.GetQuantumValues(parameterIdentifiers);
        public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier) => Quantizer.IsParameterQuantizable(parameterIdentifier);

        /// <summary>
        /// Returns false for unknown names, for any exception while mapping or fetching a raw
        /// value, and when the final value is not of type T. On every failure path value stays
        /// default(T).
        /// </summary>
        private bool TryGetMemberValue<T>(ParameterIdentifier parameterName,
                                          Func<IEnumerable<ParameterKey>, IDictionary<ParameterKey, object>> untypedValueRetriever,
                                          out T value)
        {
            // The out value is set first, so every early return leaves it at default(T).
            value = default(T);

            if (!Contains(parameterName))
            {
                return false;
            }

            // We need to denormalize, since we're reading from the device and not the translations.
            IEnumerable<ParameterIdentifier> denormalizedNames = new[] { parameterName };
            if (CustomTranslations != null)
            {
                denormalizedNames = CustomTranslations.NormalizeParameters(denormalizedNames);
            }

            var tempResults = new DigitalInstrumentValues();
            foreach (var d in denormalizedNames)
            {
                object resultValue;
                try
                {
                    var parameterKey = ParameterMap[d].PreferNonVolatile;
                    // The retriever is called with a single non-volatile key and indexed by that
                    // key; a missing entry throws and is turned into a false result.
                    resultValue = untypedValueRetriever(new[] { parameterKey })[parameterKey];
                }
                catch (Exception)
                {
                    return false;
                }

                tempResults.Add(d, resultValue);
            }

            if (CustomTranslations != null)
            {
                // Translation is limited to the requested name, so only that name's entry is
                // expected in the result.
                tempResults = CustomTranslations.DeserializeCustomParameters(tempResults, new HashSet<ParameterIdentifier>(new[] { parameterName }));
            }

            // Without a translator the raw identifier is the requested name itself, so this index
            // finds it directly.
            var outResult = tempResults[parameterName];
            // The is T test does no numeric conversion; for example, a boxed int requested as long
            // fails and returns false.
            if (outResult is T)
            {
                value = (T)outResult;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
