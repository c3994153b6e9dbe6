/*
 * Turns a list of normalized values into parameter values one element at a time. Each value is
 * paired with the absolute maximum at the same index, and the subclass's GetParameterValue formula
 * does the arithmetic. A null input counts as empty, so it succeeds only when there are no
 * maximums. Any count mismatch throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;
using static PRINOZO.Common.Extensions.System.ReadOnlyListExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public abstract class GainBasedNormalizedValueToParameterValueTranslator<T> : IGainBasedValueTranslator<T>
    {
        /// <summary>
        /// The setter is public and the getter private. Maximums can be swapped after construction,
        /// and the next Translate uses the new list.
        /// </summary>
        public IReadOnlyList<T> AbsoluteMaximumValues { private get; set; }

        protected readonly T NormalizedMaximumValue;

        protected GainBasedNormalizedValueToParameterValueTranslator(IEnumerable<T> absoluteMaximumValues, T normalizedMaximumValue)
        {
            // Null maximums become an empty array.
            AbsoluteMaximumValues = absoluteMaximumValues?.AsReadOnlyList() ?? Array.Empty<T>();
            NormalizedMaximumValue = normalizedMaximumValue;
        }

        public IReadOnlyList<T> Translate(IReadOnlyList<T> value)
        {
            IReadOnlyList<T> normalizedValue = value ?? Array.Empty<T>();

            if (normalizedValue.Count != AbsoluteMaximumValues.Count)
            {
                throw new ArgumentException("Must contain the same number of values as the maximum gain values list", nameof(value));
            }

            return normalizedValue.ZipToArray(AbsoluteMaximumValues, GetParameterValue);
        }

        protected abstract T GetParameterValue(T normalizedValue, T absoluteMaximumValue);

        /// <summary>
        /// Never raised.
        /// </summary>
        public event EventHandler TranslationChanged
        {
            add { }
            remove { }
        }
    }
}
