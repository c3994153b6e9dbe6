/*
 * Translates a list of boxed elements into a list of TValue, each element passing through a
 * composite element translator.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class AcousticValuePairListValueTranslator<TValue>
        : ListTranslatingValueTranslator<object, TValue>
    {
        public AcousticValuePairListValueTranslator(
            AnchoredAcousticProperty? targetAcousticProperty = null
        )
            : base(GetElementTranslator(targetAcousticProperty))
        {
        }

        /// <summary>
        /// The three-argument FollowedBy builds a fallback composite. An element that safely
        /// downcasts to a pair has its value extracted. When that downcast yields null, the element
        /// itself is cast directly to TValue.
        /// </summary>
        private static IValueTranslator<object, TValue> GetElementTranslator(
            AnchoredAcousticProperty? targetAcousticProperty
        ) => SafeDowncastingValueTranslator<object, IAcousticValuePair<TValue>>.Common
            .FollowedBy(
                new AcousticValuePairValueTranslator<TValue>(targetAcousticProperty),
                DowncastingValueTranslator<object, TValue>.Common
            );
    }
}
