using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <inheritdoc />
    public class LogicalParameterAccess : ILogicalParameterAccessAndConfiguration, IReadOnlyParameterCache
    {
        /// <summary>
        /// All five dependencies are null-checked in the constructor, so members can use them
        /// without further checks; only the logger may be passed as null and is then replaced by a
        /// category-bound default.
        /// </summary>
        private readonly IParameterCache _parameterCache;
        private readonly IElementDefinitionStorage _definitions;
        private readonly IInstrumentValueTranslator _customTranslations;
        private readonly ILogicalParameterCodec _logicalParameterCodec;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Built lazily on first use and never rebuilt, so later changes to the definitions or
        /// translations are not reflected here.
        /// </summary>
        private HashSet<ParameterIdentifier> _parameterNames;

        /// <inheritdoc />
        public event EventHandler<ParameterValueIsOutOfRangeEventArgs> ParameterValueIsOutOfRange;

        private HashSet<ParameterIdentifier> ParameterNames
        {
            get
            {
                if (_parameterNames == null)
                {
                    // The firmware names pass through the custom translator first, so the set
                    // holds the names callers use, not raw device names.
                    _parameterNames = _customTranslations.DenormalizeParameters(_definitions.AvailableSimpleParameterNames)!.ToHashSet();
                }
                return _parameterNames;
            }
        }

        public IReadOnlyList<int> AvailablePresetIndices => _definitions.AvailablePresetIndices;
        public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames => ParameterNames;

        /// <inheritdoc />
        public ILogicalParameterAccessConfiguration Configuration { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalParameterAccess"/> class.
        /// </summary>
        /// <param name="elementDefinitions">The element definitions.</param>
        /// <param name="parameterCache">The parameter cache.</param>
        /// <param name="customTranslations">The custom translations.</param>
        /// <param name="configuration">The enumerable parameter access configuration.</param>
        /// <param name="logicalParameterCodec">Logical Parameter codec.</param>
        /// <param name="logger">The logger to use or <c>null</c> to use the <see cref="Common"/> category.</param>
        public LogicalParameterAccess(IElementDefinitionStorage elementDefinitions,
                                            IParameterCache parameterCache,
                                            IInstrumentValueTranslator customTranslations,
                                            ILogicalParameterAccessConfiguration configuration,
                                            ILogicalParameterCodec logicalParameterCodec,
                                            ICategorizedLogger logger = null)
        {
            Configuration = configuration.ThrowIfNull(nameof(configuration));
            _definitions = elementDefinitions.ThrowIfNull(nameof(elementDefinitions));
            _parameterCache = parameterCache.ThrowIfNull(nameof(parameterCache));
            _customTranslations = customTranslations.ThrowIfNull(nameof(customTranslations));
            _logicalParameterCodec = logicalParameterCodec.ThrowIfNull(nameof(logicalParameterCodec));
            // The subscription is never removed, so the codec keeps this instance reachable for as
            // long as the codec lives.
            _logicalParameterCodec.ElementValueIsOutOfRange += LogicalParameterCodec_ElementValueIsOutOfRange;
            _logger = logger ?? Logger.Common().BindCategory(this);
        }

        /// <inheritdoc />
        public event EventHandler ParameterValuesCommittedToDevice
        {
            // The event is forwarded to the cache, so handlers are attached to the cache and
            // receive the cache as sender, not this instance.
            add => _parameterCache.ParameterValuesCommittedToDevice += value;
            remove => _parameterCache.ParameterValuesCommittedToDevice -= value;
        }

        /// <inheritdoc />
        public event EventHandler<DigitalInstrumentValues> ParameterValuesWrittenToCache
        {
            add => _parameterCache.ParameterValuesWrittenToCache += value;
            remove => _parameterCache.ParameterValuesWrittenToCache -= value;
        }

        /// <inheritdoc />
        public bool Contains(ParameterIdentifier parameterId)
        {
            // Handle arrays first.
            if (parameterId.Element.HasValue)
            {
                // An array element is looked up by its base name without the index, because only
                // base names are held in the set.
                var paramWithoutIndex = new ParameterIdentifier(parameterId.Context, parameterId.Name);
                if (ParameterNames.Contains(paramWithoutIndex))
                {
                    // Valid indices run from 0 to count - 1; with a count of 4, element 3 is
                    // accepted and element 4 is rejected. A count of 0 rejects every index, and a
                    // negative index is never rejected here.
                    return parameterId.Element <= ElementCount(paramWithoutIndex) - 1;
                }
                return false;
            }
            return ParameterNames.Contains(parameterId);
        }

        /// <inheritdoc />
        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
        {
            throw new NotSupportedException("Reading of default values is not supported in Piccolo devices.");
        }

        /// <inheritdoc />
        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value)
        {
            // Any exception from the definition lookup is caught in TryGetMemberValue and turned
            // into a false result.
            object UntypedValueRetriever(ParameterIdentifier identifier) => _definitions.GetDefinitionFor(identifier).RawMinValue;
            return TryGetMemberValue(parameterName, UntypedValueRetriever, out value);
        }

        /// <inheritdoc />
        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value)
        {
            object UntypedValueRetriever(ParameterIdentifier identifier) => _definitions.GetDefinitionFor(identifier).RawMaxValue;
            return TryGetMemberValue(parameterName, UntypedValueRetriever, out value);
        }

        /// <inheritdoc />
        public int ElementCount(ParameterIdentifier parameterName)
        {
            // Check for custom translations first, then refer to the firmware metadata
            return _customTranslations.OverrideElementCount(parameterName) ?? _definitions.ElementCount(parameterName);
        }

        /// <inheritdoc />
        public void CommitWrites(bool verify = true) => CommitWritesAsync(verify).AwaitSynchronously();

        /// <inheritdoc />
        public async Task CommitWritesAsync(bool verify = true)
        {
            if (!verify)
            {
                // The flag is only logged; the commit runs exactly as it would with verify set.
                _logger.Warn("The Logical Parameter Interface always verifies device commits. Setting the verify flag to false is not supported.");
            }

            await _parameterCache.CommitWritesAsync().ConfigureAwait(false);
        }

        /// <inheritdoc />
        public DigitalInstrumentValues ReadValues(bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            // We always do a verified read from the device. this parameter is only used with eDCN where reading from RAM cache is preferred.
            if (!verify || !preferVolatileWhenAvailable)
            {
                _logger.Warn($"'{nameof(verify)}' and '{nameof(preferVolatileWhenAvailable)}' arguments are not supported by the logical parameter access.");
            }

            // This reads every available simple parameter, so the cost grows with the size of the
            // firmware definition.
            return ReadParameterValuesAsync(AvailableSimpleParameterNames).AwaitSynchronously();
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetCachedParameterValues() => _parameterCache.GetCachedParameterValues();

        /// <inheritdoc />
        public DigitalInstrumentValues GetPendingParameterValues() => _parameterCache.GetPendingParameterValues();

        /// <summary>
        /// Not supported.
        /// </summary>
        public DigitalInstrumentValues ReadValuesForMemory(int memoryIndex, bool verify = true)
            => throw new NotSupportedException("This method is not supported for Piccolo/LPI. Read all parameters from a specific context or group instead.");

        /// <inheritdoc />
        public DigitalInstrumentValues ReadValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
            => ReadValuesAsync(parameterIdentifiers, verify, preferVolatileWhenAvailable).AwaitSynchronously();

        /// <inheritdoc />
        public async Task<DigitalInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            // We always do a verified read from the device. this parameter is only used with eDCN where reading from RAM cache is preferred.
            if (!verify || !preferVolatileWhenAvailable)
            {
                _logger.Warn($"'{nameof(verify)}' and '{nameof(preferVolatileWhenAvailable)}' arguments are not supported by the logical parameter access.");
            }

            return await ReadParameterValuesAsync(parameterIdentifiers).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public DigitalInstrumentValues RefreshCachedValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
            => RefreshCachedValuesAsync(parameterIdentifiers, verify, preferVolatileWhenAvailable).AwaitSynchronously();

        /// <inheritdoc />
        public async Task<DigitalInstrumentValues> RefreshCachedValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            // We always do a verified read from the device. this parameter is only used with eDCN where reading from RAM cache is preferred.
            if (!verify || !preferVolatileWhenAvailable)
            {
                _logger.Warn($"'{nameof(verify)}' and '{nameof(preferVolatileWhenAvailable)}' arguments are not supported by the logical parameter access.");
            }

            // forceRead makes the cache go to the device even for values it already holds, which
            // is the only difference from ReadValuesAsync.
            return await ReadParameterValuesAsync(parameterIdentifiers,forceRead: true).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void Rollback() => _parameterCache.Rollback();

        /// <inheritdoc />
        public void WriteValues(DigitalInstrumentValues instrumentValues,
                                MirroredParameterOption mirroredParameterOption = MirroredParameterOption.MirrorToBothWhenAvailable,
                                bool throwOnReadOnly = true)
        {
            // Convert custom parameters to their device representation first.
            var deviceValues = _customTranslations.SerializeCustomParameters(instrumentValues, parameterIds => ReadValues(parameterIds));

            // If enabled, check for read-only parameters
            if (throwOnReadOnly)
            {
                // FirstOrDefault yields a default pair when nothing matches, and a null Name on
                // its key is taken to mean that no read-only parameter was found.
                var readOnlyParam = deviceValues.FirstOrDefault(param => IsReadOnly(param.Key)).Key;
                // The check runs on the device form, after serialization, so a custom parameter is
                // blocked when any device parameter it maps to is read-only.
                if (readOnlyParam.Name != null)
                {
                    throw new InvalidOperationException(
                        FormattableString.Invariant($"Cannot write to read-only parameter: {readOnlyParam}."));
                }
            }

            // Values are only staged in the cache here; CommitWrites sends them to the device.
            _parameterCache.WriteValues(deviceValues);
        }

        /// <inheritdoc />
        public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues)
        {
            // Convert custom parameters to their device representation first.
            var deviceRepresentation = _customTranslations.SerializeCustomParameters(parameterValues, parameterIds => ReadValues(parameterIds));

            // Quantize custom params, as well. Then convert them back to custom representation.
            var quantizedValues = _logicalParameterCodec.QuantizeValues(deviceRepresentation, _definitions);

            // The caller's keys are kept so deserialization returns values under the same custom
            // names that were passed in.
            var parameterNames = new HashSet<ParameterIdentifier>(parameterValues.Keys);
            return _customTranslations.DeserializeCustomParameters(quantizedValues, parameterNames);
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            throw new NotSupportedException("Getting quantum values from the Logical Parameter Access is not yet supported");
        }

        /// <inheritdoc />
        public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier)
        {
            // It is quantizable if it exists in the firmware.
            return Contains(parameterIdentifier);
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetDefaultValuesFor(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            throw new NotSupportedException("Reading of default values is not supported by the Logical Parameter Interface.");
        }

        /// <inheritdoc />
        public bool IsReadOnly(ParameterIdentifier parameterName)
        {
            // An unknown parameter is reported as writable rather than raising an error.
            if (!Contains(parameterName))
            {
                return false;
            }

            // Check/convert for custom parameters.
            IEnumerable<ParameterIdentifier> denormalizedParams = new[] { parameterName };
            // One custom parameter can map to several device parameters; it counts as read-only if
            // any one of them is. Names with no definition are skipped.
            denormalizedParams = _customTranslations.NormalizeParameters(denormalizedParams);

            return denormalizedParams.Any(param =>
                                            _definitions.TryGetDefinitionFor(param, out var def) && def.IsReadOnly);
        }

        /// <summary>
        /// Read multiple values at a time from the parameter cache.
        /// If there are pending writes to commit, those are ignored.
        /// </summary>
        /// <param name="parameters">A collection (preferably a pre-created one) of elements to read from the device.</param>
        /// <param name="forceRead">Indicates whether to force the read even when a value is already cached.</param>
        /// <returns>Parameter values.</returns>
        private async Task<DigitalInstrumentValues> ReadParameterValuesAsync(IEnumerable<ParameterIdentifier> parameters, bool forceRead = false)
        {
            // Building a set removes duplicate requests before they are normalized and read.
            var requestedParameters = new HashSet<ParameterIdentifier>(parameters);

            // Convert custom parameters to their device representation first.
            var parameterReads = _customTranslations.NormalizeParameters(requestedParameters).AsCollection();

            var deviceValues = await _parameterCache.GetParameterValuesAsync(parameterReads, forceRead).ConfigureAwait(false);

            // Deserialize custom parameters, after read from the device
            return _customTranslations.DeserializeCustomParameters(deviceValues, requestedParameters);
        }

        /// <inheritdoc/>
        public void InvalidateCachedVolatileMemory()
        {
            // do nothing as LPI reads values directly from device if memory is a valid volatile memory.
        }

        /// <summary>
        /// Tries the get the desired member value under parameter with a custom retriever. If the member value is an invalid type, returns false.
        /// </summary>
        private bool TryGetMemberValue<T>(ParameterIdentifier parameterName, Func<ParameterIdentifier, object> untypedValueRetriever, out T value)
        {
            // The out value stays at default on every false return.
            value = default;
            if (!Contains(parameterName))
            {
                return false;
            }

            // Normalize parameters given
            var normalizedParams = new[] { parameterName }.AsEnumerable();
            // A custom parameter may expand into several device parameters, and each is looked up
            // separately before they are recombined.
            normalizedParams = _customTranslations.NormalizeParameters(normalizedParams);

            var untypedValues = new DigitalInstrumentValues();
            foreach (var identifier in normalizedParams)
            {
                object untypedValue;
                try
                {
                    untypedValue = untypedValueRetriever(identifier);
                }
                catch
                {
                    // Any failure to retrieve one member makes the whole lookup return false
                    // instead of throwing.
                    return false;
                }
                untypedValues.Add(identifier, untypedValue);
            }

            // Deserialize custom values.
            untypedValues = _customTranslations.DeserializeCustomParameters(untypedValues, new HashSet<ParameterIdentifier>{parameterName});
            var normalizedValue = untypedValues[parameterName];

            // No conversion is attempted; for example, a boxed int requested as long fails this
            // test and returns false.
            if (normalizedValue is T normalizedValueT)
            {
                value = normalizedValueT;
            }
            else
            {
                return false; // can't deserialize to this type.
            }

            return true;
        }

        /// <summary>
        /// Turns element-level codec errors into parameter-level events, so subscribers see
        /// parameter identifiers rather than element keys.
        /// </summary>
        private void LogicalParameterCodec_ElementValueIsOutOfRange(object sender, ElementValueIsOutOfRangeEventArgs e)
        {
            var op = e.IsSetOperation ? "Set" : "Read";
            var paramToLog = _definitions.GetParameterIdentifier(e.ElementKey);
            _logger.Error(FormattableString.Invariant($"The element value '{e.Value}' of the parameter '{paramToLog}' is out of range. MinValue: {e.MinValue}, MaxValue: {e.MaxValue}, Operation: {op}."));
            ParameterValueIsOutOfRange?.Invoke(this, new ParameterValueIsOutOfRangeEventArgs(paramToLog, e.IsSetOperation));
        }
    }
}
