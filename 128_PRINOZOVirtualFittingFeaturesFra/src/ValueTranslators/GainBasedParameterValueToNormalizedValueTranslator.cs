/*
 * Turns a list of parameter values into normalized values one element at a time. Each value is
 * paired with the absolute maximum at the same index, and the subclass's GetNormalizedValue
 * formula does the arithmetic. A null input counts as empty, so it succeeds only when there are no
 * maximums. Any count mismatch throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;
using static PRINOZO.Common.Extensions.System.ReadOnlyListExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public abstract class GainBasedParameterValueToNormalizedValueTranslator<T> : IGainBasedValueTranslator<T>
    {
        /// <summary>
        /// The setter is public and the getter private. Replacing the maximums affects every later
        /// Translate call.
        /// </summary>
        public IReadOnlyList<T> AbsoluteMaximumValues { private get; set; }

        protected readonly T NormalizedMaximumValue;

        protected GainBasedParameterValueToNormalizedValueTranslator(IEnumerable<T> absoluteMaximumValues, T normalizedMaximumValue)
        {
            // Null maximums become an empty array.
            AbsoluteMaximumValues = absoluteMaximumValues?.AsReadOnlyList() ?? Array.Empty<T>();
            NormalizedMaximumValue = normalizedMaximumValue;
        }

        public IReadOnlyList<T> Translate(IReadOnlyList<T> value)
        {
            IReadOnlyList<T> parameterValue = value?.AsReadOnlyList() ?? Array.Empty<T>();

            if (parameterValue.Count != AbsoluteMaximumValues.Count)
            {
                throw new ArgumentException("Must contain the same number of values as the maximum gain values list", nameof(value));
            }

            return parameterValue.ZipToArray(AbsoluteMaximumValues, GetNormalizedValue);
        }

        protected abstract T GetNormalizedValue(T parameterValue, T absoluteMaximumValue);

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
