/*
 * Quantizes digital instrument values and answers default, minimum, maximum and element-count
 * queries, using a parameter definition map fetched once in the constructor for one firmware
 * configuration version. When a custom translator is supplied, QuantizeValues and GetQuantumValues
 * pass the caller's identifiers or values through it before the definitions are looked up, then
 * hand the results back to it for deserialization. Quantization looks only in the main map and
 * rejects unknown parameters, while the property queries also look in a second map of
 * non-quantizable definitions. That second map exists only after AddParameters has run, so those
 * queries see added parameters only after that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public class ParameterPropertyAndQuantizationAccess : IParameterPropertyAndQuantizationAccess, IDigitalParameterValuesQuantizer
    {
        private readonly FirmwareConfigurationVersion _configurationVersion;
        private readonly IDictionary<ParameterIdentifier, ParameterDefinition> _definitionMap;
        /// <summary>
        /// Not readonly because AddParameters creates it on first use; it stays null until then and
        /// afterwards only grows.
        /// </summary>
        private IDictionary<ParameterIdentifier, ParameterDefinition> _nonQuantizableParameterDefinitionMap;
        private readonly IInstrumentValueTranslator _customTranslations;
        /// <summary>
        /// May be null only when no custom translator is given; the constructor enforces this
        /// pairing.
        /// </summary>
        private readonly Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> _additionalParameterReader;
        private readonly ICategorizedLogger _logger;
        private readonly IFirmwareMetadataProvider _firmwareMetadataProvider;

        public ParameterPropertyAndQuantizationAccess(IParameterDefinitionMapProvider definitionMapProvider, FirmwareConfigurationVersion configurationVersion,
                                                      IInstrumentValueTranslator customTranslations = null, string useCaseName = "ParameterQuantizer",
                                                      Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> additionalParameterReader = null,
                                                      Logger logger = null, IFirmwareMetadataProvider firmwareMetadataProvider = null)
        {
            _configurationVersion = configurationVersion.ThrowIfNull(nameof (configurationVersion));
            definitionMapProvider.ThrowIfNull(nameof (definitionMapProvider));
            _firmwareMetadataProvider = firmwareMetadataProvider;
            _customTranslations = customTranslations;
            // A translator without a reader is rejected here, because QuantizeValues always hands
            // this reader to the translator's serialization step.
            if (additionalParameterReader == null && customTranslations != null)
                throw new ArgumentNullException(nameof (additionalParameterReader), FormattableString.Invariant($"{nameof (additionalParameterReader)} cannot be null if {nameof (customTranslations)} is not null."));
            _additionalParameterReader = additionalParameterReader;
            _logger = (logger ?? Logger.Common()).BindCategory(this);
            _definitionMap = definitionMapProvider.GetParameterDefinitionMap(configurationVersion, useCaseName);
        }

        public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues)
        {
            // Falls back to the input values both when there is no translator and when the
            // translator returns null.
            DigitalInstrumentValues instrumentValues1 = _customTranslations?.SerializeCustomParameters(parameterValues, _additionalParameterReader);
            if (instrumentValues1 == null)
                instrumentValues1 = parameterValues;
            DigitalInstrumentValues instrumentValues2 = new DigitalInstrumentValues();
            foreach (KeyValuePair<ParameterIdentifier, object> keyValuePair in instrumentValues1)
            {
                // Passing true for throwIfNotFound means one unknown key makes the whole call
                // throw ArgumentException. Values outside a definition's range are reported to the
                // logger through the callback.
                object obj = GetParameterDefinition(keyValuePair.Key, false, true).QuantizeValueAsObject(keyValuePair.Value, GetOutOfRangeCallback(keyValuePair.Key));
                instrumentValues2.Add(keyValuePair.Key, obj);
            }
            // The deserializer receives the caller's original key set along with the quantized
            // values.
            return _customTranslations?.DeserializeCustomParameters(instrumentValues2, new HashSet<ParameterIdentifier>(parameterValues.Keys)) ?? instrumentValues2;
        }

        public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            // The deduplicated set goes only to the translator. Without a translator, the loop
            // walks the original sequence, so any repeated identifiers in it reach Add again.
            HashSet<ParameterIdentifier> parameterIdentifiers1 = new HashSet<ParameterIdentifier>(parameterIdentifiers);
            IEnumerable<ParameterIdentifier> parameterIdentifiers2 = _customTranslations?.NormalizeParameters(parameterIdentifiers1) ?? parameterIdentifiers;
            DigitalInstrumentValues instrumentValues = new DigitalInstrumentValues();
            foreach (ParameterIdentifier parameterIdentifier in parameterIdentifiers2)
            {
                // Unknown identifiers throw ArgumentException, as in QuantizeValues.
                object instrumentValue = GetParameterDefinition(parameterIdentifier, false, true).RawQuantumValue;
                instrumentValues.Add(parameterIdentifier, instrumentValue);
            }
            return _customTranslations?.DeserializeCustomParameters(instrumentValues, parameterIdentifiers1) ?? instrumentValues;
        }

        public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier)
        {
            IInstrumentValueTranslator customTranslations = _customTranslations;
            // With a translator, a parameter counts as quantizable only if every identifier it
            // normalizes to is in the main map. An empty normalization result gives true, because
            // All is true on an empty sequence.
            return customTranslations == null ? _definitionMap.ContainsKey(parameterIdentifier) : customTranslations.NormalizeParameters(new[] { parameterIdentifier }).All(_definitionMap.ContainsKey);
        }

        /// <summary>
        /// The closure captures the parameter identifier so the log message names it. The sender
        /// and operation arguments are ignored.
        /// </summary>
        private ParameterDefinition.OutOfRangeCallback GetOutOfRangeCallback(ParameterIdentifier parameter)
        {
            return (sender, operation, val, minValue, maxValue) =>
                {
                    _logger.Error(
                        FormattableString.Invariant($"\'{parameter}\' encoded value \'{val}\' is out of range. MinValue: {minValue}, MaxValue: {maxValue}."));
                };
        }

        /// <summary>
        /// Lookup order is the main map first, then the non-quantizable map only when requested and
        /// already created. A miss returns null, which comes from the failed TryGetValue, unless
        /// throwIfNotFound is set.
        /// </summary>
        private ParameterDefinition GetParameterDefinition(ParameterIdentifier parameter, bool includeNonQuantizableParameters = false, bool throwIfNotFound = false)
        {
            ParameterDefinition parameterDefinition;
            if (_definitionMap.TryGetValue(parameter, out parameterDefinition))
                return parameterDefinition;
            if (includeNonQuantizableParameters && _nonQuantizableParameterDefinitionMap != null && _nonQuantizableParameterDefinitionMap.TryGetValue(parameter, out parameterDefinition))
                return parameterDefinition;
            if (throwIfNotFound)
                throw new ArgumentException(FormattableString.Invariant($"Unknown parameter {parameter}."), nameof (parameter));
            return parameterDefinition;
        }

        /// <summary>
        /// Missing definitions produce null, which fails the type test, so the result is false with
        /// default(T). The test does not convert types: a boxed int raw value requested as long
        /// also returns false.
        /// </summary>
        private bool TryGetParameterProperty<T>(ParameterIdentifier parameterName, Func<ParameterDefinition, object> getValueFunc, out T value)
        {
            object obj = getValueFunc(GetParameterDefinition(parameterName, true));
            if (!(obj is T))
            {
                value = default (T);
                return false;
            }
            value = (T)obj;
            return true;
        }

        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return TryGetParameterProperty(parameterName, def =>
            {
                if (def == null)
                    return null;
                return def.RawDefaultValue;
            }, out value);
        }

        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return TryGetParameterProperty(parameterName, def =>
            {
                if (def == null)
                    return null;
                return def.RawMinValue;
            }, out value);
        }

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return TryGetParameterProperty(parameterName, def =>
            {
                if (def == null)
                    return null;
                return def.RawMaxValue;
            }, out value);
        }

        /// <summary>
        /// Searches both maps, so parameters registered through AddParameters are found here as
        /// well.
        /// </summary>
        public int ElementCount(ParameterIdentifier parameterName)
        {
            return GetParameterDefinition(parameterName, true).ElementCount;
        }

        /// <summary>
        /// Only the main map is consulted; parameters added through AddParameters are not reported
        /// here or by AvailableSimpleParameterNames.
        /// </summary>
        public bool Contains(ParameterIdentifier parameterId)
        {
            return _definitionMap.ContainsKey(parameterId);
        }

        public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames => _definitionMap.Keys;

        /// <summary>
        /// On the first call the provider's whole map becomes the non-quantizable map. Later calls
        /// add only keys missing from both maps, so existing definitions are never replaced.
        /// </summary>
        public void AddParameters(IEnumerable<ParameterIdentifier> parameterNames)
        {
            IParameterDefinitionMapProvider parameterDefinitionMapProvider = CreateParameterDefinitionMapProvider(parameterNames);
            if (_nonQuantizableParameterDefinitionMap == null)
            {
                _nonQuantizableParameterDefinitionMap = parameterDefinitionMapProvider.GetParameterDefinitionMap(_configurationVersion, null);
            }
            else
            {
                // ToList materializes the filtered entries before any are added, because the
                // filter reads the same map the loop adds to.
                foreach (KeyValuePair<ParameterIdentifier, ParameterDefinition> keyValuePair in parameterDefinitionMapProvider.GetParameterDefinitionMap(_configurationVersion, null).Where(x => !_nonQuantizableParameterDefinitionMap.ContainsKey(x.Key) && !_definitionMap.ContainsKey(x.Key)).ToList())
                    _nonQuantizableParameterDefinitionMap.Add(keyValuePair);
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own provider. Identifiers are passed as strings,
        /// together with the parent logger rather than the category-bound one.
        /// </summary>
        protected virtual IParameterDefinitionMapProvider CreateParameterDefinitionMapProvider(IEnumerable<ParameterIdentifier> parameterNames)
        {
            return new SpecifiedParameterDefinitionMapProvider(_firmwareMetadataProvider, parameterNames.Select(x => x.ToString()).AsReadOnlyCollection(), null, null, null, _logger.ParentLogger);
        }
    }
}
