/*
 * Stands in wherever an IParameterPropertyAndQuantizationAccess is needed but no parameter data
 * exists. It knows no parameters, so every query fails or comes back empty. Value operations pass
 * data through untouched. A single shared instance is created lazily through Common, and the
 * private constructor leaves Common as the only way to obtain one.
 */
namespace PRINOZO.Common.Parameters
{
    using System.Collections.Generic;
    using System.Linq;
    using ComponentFramework.Data;
    using Extensions.System;

    public class NullParameterPropertyAndQuantizationAccess:
        IParameterPropertyAndQuantizationAccess
    {
        private static NullParameterPropertyAndQuantizationAccess _common;
        public static NullParameterPropertyAndQuantizationAccess Common =>
          ThreadSafe.LazyInit(ref _common, () => new NullParameterPropertyAndQuantizationAccess());

        private NullParameterPropertyAndQuantizationAccess()
        {
            AvailableSimpleParameterNames = new ParameterIdentifier[0];
        }

        /// <summary>
        /// No quantization takes place; the same object that was passed in is returned.
        /// </summary>
        public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues)
        {
            return parameterValues;
        }

        /// <summary>
        /// Each requested identifier is paired with a null quantum, so three identifiers give three
        /// entries whose values are all null.
        /// </summary>
        public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            return new DigitalInstrumentValues(parameterIdentifiers.Select(pi =>
                new KeyValuePair<ParameterIdentifier, object>(pi, null)));
        }

        /// <summary>
        /// Answers true for any identifier, even though Contains reports that no parameter is
        /// known.
        /// </summary>
        public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier)
        {
            return true;
        }

        /// <summary>
        /// This method and the min and max lookups below always fail, setting the out value to
        /// default(T), for example 0 for int.
        /// </summary>
        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
        {
            value = default(T);
            return false;
        }

        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value)
        {
            value = default(T);
            return false;
        }

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value)
        {
            value = default(T);
            return false;
        }

        public int ElementCount(ParameterIdentifier parameterName)
        {
            return 0;
        }

        public bool Contains(ParameterIdentifier parameterId)
        {
            return false;
        }

        public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames { get; }
    }
}
