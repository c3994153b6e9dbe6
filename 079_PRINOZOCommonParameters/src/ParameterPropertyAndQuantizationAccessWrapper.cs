/*
 * Forwards every property and quantization query to a wrapped access object that can be replaced
 * later through UpdateAccess. Holders of the wrapper keep one reference while the data behind it
 * changes. Each call reads the current target, so results after UpdateAccess come from the new
 * object.
 */
namespace PRINOZO.Common.Parameters
{
    using System.Collections.Generic;
    using ComponentFramework.Data;
    using Extensions.System;

    public class ParameterPropertyAndQuantizationAccessWrapper :
      IParameterPropertyAndQuantizationAccessWrapper
    {
        private IParameterPropertyAndQuantizationAccess _wrappedAccess;

        public ParameterPropertyAndQuantizationAccessWrapper(IParameterPropertyAndQuantizationAccess wrappedAccess)
        {
            // The initial target must be non-null; UpdateAccess performs no such check on later
            // replacements.
            _wrappedAccess = wrappedAccess.ThrowIfNull(nameof(wrappedAccess));
        }

        public void UpdateAccess(IParameterPropertyAndQuantizationAccess access)
        {
            _wrappedAccess = access;
        }

        public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues)
        {
            return _wrappedAccess.QuantizeValues(parameterValues);
        }

        public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            return _wrappedAccess.GetQuantumValues(parameterIdentifiers);
        }

        public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier)
        {
            return _wrappedAccess.IsParameterQuantizable(parameterIdentifier);
        }

        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return _wrappedAccess.TryGetDefaultValue(parameterName, out value);
        }

        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return _wrappedAccess.TryGetMinValue(parameterName, out value);
        }

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return _wrappedAccess.TryGetMaxValue(parameterName, out value);
        }

        public int ElementCount(ParameterIdentifier parameterName)
        {
            return _wrappedAccess.ElementCount(parameterName);
        }

        public bool Contains(ParameterIdentifier parameterId)
        {
            return _wrappedAccess.Contains(parameterId);
        }

        /// <summary>
        /// Read from the current target on each access, not captured at construction.
        /// </summary>
        public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames => _wrappedAccess.AvailableSimpleParameterNames;

        /// <summary>
        /// Parameters are added only when the current target implements
        /// IParameterPropertyExtendedProvider; for any other target the call has no effect.
        /// </summary>
        public void AddParameters(IEnumerable<ParameterIdentifier> parameterNames)
        {
            (_wrappedAccess as IParameterPropertyExtendedProvider)?.AddParameters(parameterNames);
        }
    }
}
