/*
 * Quantizes a list of acoustic-value pairs by quantizing only their digital values, through a
 * wrapped quantizer that works on plain lists of T, and writing the results back into the pairs.
 * Quantize pulls the digital values into an array and hands the whole array to the inner quantizer
 * in one call. It then walks the input by index, keeping each pair whose digital value did not
 * change and cloning the rest with the new value. The quantum value comes from the inner
 * quantizer, wrapped as immutable pairs that carry only a digital value.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public class AcousticListParameterValueQuantizer<T> : ISingleParameterValueQuantizer<IReadOnlyList<IAcousticValuePair<T>>>
    {
        /// <summary>
        /// Quantize reads its output by the same indexes as its input, so it must return a list at
        /// least as long as the one it was given.
        /// </summary>
        private readonly ISingleParameterValueQuantizer<IReadOnlyList<T>> _digitalParameterValueQuantizer;

        public AcousticListParameterValueQuantizer(
            ISingleParameterValueQuantizer<IReadOnlyList<T>> digitalParameterValueQuantizer
        )
        {
            _digitalParameterValueQuantizer =
                digitalParameterValueQuantizer.ThrowIfNull(nameof(digitalParameterValueQuantizer));
        }

        public IReadOnlyList<IAcousticValuePair<T>> Quantize(IReadOnlyList<IAcousticValuePair<T>> parameterValue)
        {
            // A null list returns null without calling the inner quantizer. An empty list still
            // makes one inner call, with an empty array, and yields an empty array.
            if (parameterValue == null)
            {
                return null;
            }

            // The original values are kept so each position can be compared with its quantized
            // counterpart when the result is built.
            var originalDigitalValues = parameterValue.SelectToArray(v => v.DigitalValue);
            var quantizedDigitalValues = _digitalParameterValueQuantizer.Quantize(originalDigitalValues);

            // A new array is returned, so the caller's list is never modified. Pairs whose value
            // did not change are the same instances as in the input.
            var quantizedParameterValue = new IAcousticValuePair<T>[parameterValue.Count];
            for (var i = 0; i < parameterValue.Count; i++)
            {
                quantizedParameterValue[i] = CloneAndSetDigitalValueIfNeeded(
                    parameterValue[i],
                    originalDigitalValues[i],
                    quantizedDigitalValues[i]
                );
            }

            return quantizedParameterValue;
        }

        public bool HasQuantumValue => _digitalParameterValueQuantizer.HasQuantumValue;

        /// <summary>
        /// A new list is built on every read: each inner quantum element becomes its own
        /// digital-only pair.
        /// </summary>
        public IReadOnlyList<IAcousticValuePair<T>> QuantumValue =>
            _digitalParameterValueQuantizer.QuantumValue.SelectToReadOnlyList(qv =>
                new ImmutableDigitalOnlyAcousticValuePair(qv));

        private static IAcousticValuePair<T> CloneAndSetDigitalValueIfNeeded(
            IAcousticValuePair<T> acousticValuePair,
            T originalDigitalValue,
            T quantizedDigitalValue
        )
        {
            // Uses the static object.Equals, which treats two nulls as equal. For example, with
            // 3.0 quantized to 3.0 the input pair is returned as is, while 3.2 quantized to 3.0
            // gets a clone whose DigitalValue is 3.0.
            if (Equals(originalDigitalValue, quantizedDigitalValue))
            {
                return acousticValuePair;
            }

            // The pair is cloned before the setter runs so the caller's pair keeps its original
            // digital value.
            var newAcousticValuePair = acousticValuePair.Clone();
            newAcousticValuePair.DigitalValue = quantizedDigitalValue;
            return newAcousticValuePair;
        }

        /// <summary>
        /// Pair used only to express quantum values. It is anchored to Digital and exposes a
        /// readable digital value. Every setter, the acoustic getter and ToReadOnly throw.
        /// </summary>
        private class ImmutableDigitalOnlyAcousticValuePair : IAcousticValuePair<T>
        {
            private readonly T _digitalValue;

            public ImmutableDigitalOnlyAcousticValuePair(T quantumValue)
            {
                _digitalValue = quantumValue;
            }

            /// <summary>
            /// The value can never change, so handlers are discarded and never called.
            /// </summary>
            public event EventHandler Changed
            {
                add
                {
                }

                remove
                {
                }
            }

            public AnchoredAcousticProperty AnchoredProperty => AnchoredAcousticProperty.Digital;

            public T AcousticValue
            {
                get => throw new InvalidOperationException("Digital-only acoustic-value pair has no acoustic value.");
                set => throw new InvalidOperationException("Cannot set the acoustic value of a digital-only acoustic-value pair.");
            }

            public T DigitalValue
            {
                get => _digitalValue;
                set => throw new InvalidOperationException("Cannot set the digital property of an immutable digital-only acoustic-value pair.");
            }

            public T AnchoredValue
            {
                get => DigitalValue;
                // Forwards to the DigitalValue setter and therefore throws as well.
                set => DigitalValue = value;
            }

            /// <summary>
            /// Returning the same instance is sound because nothing in it can change.
            /// </summary>
            public IAcousticValuePair<T> Clone() => this;

            public IReadOnlyAcousticValuePair<T> ToReadOnly() =>
                throw new InvalidOperationException("Cannot convert to ReadOnlyAcousticValuePair from an immutable digital-only acoustic-value pair.");

            /// <summary>
            /// The non-generic members forward to the typed ones and so throw the same exceptions.
            /// On set, a value that is not a T fails at the cast first.
            /// </summary>
            object IAcousticValuePair.AcousticValue
            {
                get => AcousticValue;
                set => AcousticValue = (T)value;
            }

            object IAcousticValuePair.DigitalValue
            {
                get => DigitalValue;
                set => DigitalValue = (T)value;
            }

            object IAcousticValuePair.AnchoredValue
            {
                get => AnchoredValue;
                set => AnchoredValue = (T)value;
            }

            IAcousticValuePair IAcousticValuePair.Clone() => Clone();

            IReadOnlyAcousticValuePair IAcousticValuePair.ToReadOnly() => ToReadOnly();
        }
    }
}
