/*
 * Quantizes one parameter's value by placing it alone in a DigitalInstrumentValues container,
 * passing the container to a multi-parameter quantizer and reading the same parameter back. The
 * quantum value is fetched the same way through GetQuantumValues and computed at most once through
 * a Lazy. A null result there means the parameter has no quantum value.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using System;
using System.Runtime.CompilerServices;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public class SingleParameterValueQuantizer<T> : ISingleParameterValueQuantizer<T>
    {
        private readonly ParameterIdentifier _parameterIdentifier;
        private readonly IDigitalParameterValuesQuantizer _digitalParameterValuesQuantizer;
        /// <summary>
        /// Holds the quantum value as an object, with null meaning none. Both HasQuantumValue and
        /// QuantumValue trigger the single computation.
        /// </summary>
        private readonly Lazy<object> _quantumValueLazy;

        public SingleParameterValueQuantizer(
            ParameterIdentifier parameterIdentifier,
            IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer
        )
        {
            _parameterIdentifier = parameterIdentifier;
            _digitalParameterValuesQuantizer =
                digitalParameterValuesQuantizer.ThrowIfNull(nameof(digitalParameterValuesQuantizer));

            _quantumValueLazy = new Lazy<object>(GenerateQuantumValue);
        }

        public T Quantize(T parameterValue)
        {
            // The container holds only this one parameter, keyed by its identifier through the
            // InstrumentValues indexer.
            var digitalInstrumentValues = new DigitalInstrumentValues();
            ((InstrumentValues)digitalInstrumentValues)[_parameterIdentifier] = parameterValue;

            // The quantized container is read under the same identifier and cast back to T.
            return (T)((InstrumentValues)_digitalParameterValuesQuantizer.QuantizeValues(digitalInstrumentValues))[_parameterIdentifier];
        }

        /// <summary>
        /// Reading this forces the quantum value to be generated if it has not been already.
        /// </summary>
        public bool HasQuantumValue => _quantumValueLazy.Value != null;

        public T QuantumValue
        {
            get
            {
                var quantumValue = _quantumValueLazy.Value;

                // Throws rather than returning default, so callers should check HasQuantumValue
                // first.
                if (quantumValue == null)
                {
                    throw new InvalidOperationException(
                        FormattableString.Invariant(
                            $"Quantum value retrieval attempted for parameter '{_parameterIdentifier}' that does not have a quantum value"
                        )
                    );
                }

                return (T)quantumValue;
            }
        }

        /// <summary>
        /// With Lazy's default thread-safety mode this runs at most once, even when read
        /// concurrently.
        /// </summary>
        private object GenerateQuantumValue() =>
            ((InstrumentValues)_digitalParameterValuesQuantizer.GetQuantumValues(new[] { _parameterIdentifier }))[_parameterIdentifier];
    }
}
