/*
 * Reads and writes instrument parameters directly through a logical element layer, with no cached
 * values in between. Parameter names go through a translator in both directions: requested names
 * are normalized before lookup in the element definitions, and read results are turned back into
 * the requested form. Writes are expanded from parameter values into element values and sent in
 * one call. Reads fetch all needed element values in one call and then rebuild each parameter,
 * decoding multi-element parameters through their definition. Only the denormalized set of known
 * parameter names is kept, built on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    public class NonCachingLogicalParameterAccess : INonCachingLogicalParameterAccess
    {
        #region Member Variables
        private readonly ILogicalElementAccess _elementAccess;
        private readonly IElementDefinitionStorage _definitions;
        private readonly IInstrumentValueTranslator _customTranslations;

        /// <summary>
        /// Filled on the first access to ParameterNames and reused afterwards, so changes to the
        /// definitions after that point are not seen by Contains.
        /// </summary>
        private HashSet<ParameterIdentifier> _parameterNames;
        #endregion

        #region Properties

        private ISet<ParameterIdentifier> ParameterNames
        {
            get
            {
                // The available simple names are denormalized before being stored, so Contains
                // tests names in the caller-facing form rather than the element-definition form.
                return _parameterNames ?? (_parameterNames = _customTranslations.DenormalizeParameters(_definitions.AvailableSimpleParameterNames).ToHashSet());
            }
        }
        #endregion

        #region Constructors
        public NonCachingLogicalParameterAccess(
            IElementDefinitionStorage elementDefinitions,
            ILogicalElementAccess logicalElementAccess,
            IInstrumentValueTranslator customTranslations)
        {
            _elementAccess = logicalElementAccess.ThrowIfNull("logicalElementAccess");
            _definitions = elementDefinitions.ThrowIfNull("elementDefinitions");
            _customTranslations = customTranslations.ThrowIfNull("customTranslations");
        }
        #endregion

        #region INonCachingLogicalParameterAccess Members

        /// <summary>
        /// Whether the parameter with the given name is handled.
        /// </summary>
        /// <param name="parameterId">The name of the parameter in question.</param>
        /// <returns><c>true</c> iff the parameter with the given name is handled</returns>
        public Boolean Contains(ParameterIdentifier parameterId)
        {
            return ParameterNames.Contains(parameterId);
        }

        /// <summary>
        /// Write all given parameter values in the buffered logical parameter memory.
        /// </summary>
        /// <param name="parameterValues">The parameter values to write.</param>
        public async Task WriteValuesAsync(DigitalInstrumentValues parameterValues)
        {
            // With no read-only key, FirstOrDefault yields a default pair, and its key's null Name
            // is what marks that no match was found.
            var readOnlyParameter = parameterValues.FirstOrDefault(param => IsReadOnly(param.Key)).Key;
            if (readOnlyParameter.Name != null)
            {
                throw new InvalidOperationException($"Cannot write to read-only parameter: {readOnlyParameter}.");
            }

            var elementValuesToWrite = new Dictionary<ElementKey, Object>();
            foreach (var parameterValue in (InstrumentValues)parameterValues)
            {
                // Each parameter value can expand into several element values. When two parameters
                // map to the same element key, the later one in enumeration order overwrites the
                // earlier entry.
                foreach (var element in _definitions.ExpandParameterValueToElementValues(parameterValue))
                {
                    elementValuesToWrite[element.Key] = element.Value;
                }
            }

            await _elementAccess.WriteElementValuesAsync(elementValuesToWrite).ConfigureAwait(false);
        }

        /// <summary>
        /// Whether or not the given parameter cannot be written.
        /// </summary>
        /// <param name="parameterName">The parameter in question.</param>
        /// <returns><c>true</c> iff the given parameter cannot be written</returns>
        public Boolean IsReadOnly(ParameterIdentifier parameterName)
        {
            // Parameters not in ParameterNames count as writable here, so WriteValuesAsync lets
            // them through to expansion.
            if (!Contains(parameterName))
            {
                return false;
            }

            // Normalizing one name can give several; the parameter is read-only if any of them has
            // a definition marked read-only, and names without a definition do not count.
            var translatedParameterNames = _customTranslations.NormalizeParameters(new[] { parameterName });
            return translatedParameterNames.Any(param =>
            {
                IElementDefinition paramDef;
                return _definitions.TryGetDefinitionFor(param, out paramDef) && paramDef.IsReadOnly;
            });
        }

        /// <summary>
        /// Read the current values of the parameters with the given names.
        /// </summary>
        /// <param name="parameterIdentifiers">The parameters to read.</param>
        /// <returns>the current values of the parameters with the given names</returns>
        public async Task<DigitalInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            // The set removes duplicates, so a request for A, A and B reads A once. An empty
            // request returns an empty result before any translation or device access.
            var requestedParameters = new HashSet<ParameterIdentifier>(parameterIdentifiers);
            if (!requestedParameters.Any())
            {
                return new DigitalInstrumentValues();
            }

            var translatedParameterIdentifiers = _customTranslations.NormalizeParameters(requestedParameters).AsCollection();
            // Each normalized name contributes its definition key, so all values are fetched in
            // the single ReadElementValuesAsync call below.
            var elementKeys = translatedParameterIdentifiers.Select(x => _definitions.GetDefinitionFor(x).DefinitionKey).ToArray(translatedParameterIdentifiers.Count);
            var elementValues = await _elementAccess.ReadElementValuesAsync(elementKeys).ConfigureAwait(false);

            var readValues = new DigitalInstrumentValues(translatedParameterIdentifiers.Count);
            foreach (var param in translatedParameterIdentifiers)
            {
                object val;
                var key = _definitions.GetElementKeys(param);
                // A parameter backed by one element takes that value as it is. With several
                // element keys, the values are gathered in key order and decoded by the
                // multi-element definition into one value.
                if (key.Length == 1)
                {
                    val = elementValues[key[0]];
                }
                else
                {
                    val = ((IMultiElementDefinition)_definitions.GetDefinitionFor(param)).DecodeElementValues(key.SelectToArray(k => elementValues[k]));
                }

                readValues.Add(param, val);
            }

            // Results are keyed by normalized names up to here; the translator maps them back,
            // given the original requested set.
            return _customTranslations.DeserializeCustomParameters(readValues, requestedParameters);
        }
        #endregion
    }
}
