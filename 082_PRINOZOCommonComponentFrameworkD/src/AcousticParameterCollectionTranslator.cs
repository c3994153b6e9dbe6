/*
 * Builds one value pair per input element by walking the input sequence and the translator
 * sequence in lockstep, so the nth element is paired with the nth translator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Data
{
    internal static class AcousticParameterCollectionTranslator
    {
        /// <summary>
        /// Both sequences must have the same length. With three inputs and two translators, the
        /// third input throws inside the loop; with two inputs and three translators, the check
        /// after the loop throws. When inputNeedsTranslation is false, each element is stored as
        /// the anchor as is. Otherwise it is first converted into the anchored frame by its own
        /// translator.
        /// </summary>
        internal static IEnumerable<AcousticValuePair<T>> BuildPairCollection<T>(
            IEnumerable<T> input,
            AnchoredAcousticProperty anchoredProperty,
            bool inputNeedsTranslation,
            IEnumerable<AcousticParameterTranslator<T>> translators)
        {
            var inputEnumerator = input.GetEnumerator();
            var translatorEnumerator = translators.GetEnumerator();
            var result = new List<AcousticValuePair<T>>();
            while (inputEnumerator.MoveNext())
            {
                if (!translatorEnumerator.MoveNext())
                {
                    throw new InvalidOperationException("Unable to build AcousticValuePairCollection, input length does not match translator length.");
                }

                // When the input needs translation it is converted into the anchored frame first;
                // otherwise it is stored as the anchor unchanged.
                var newPair = new AcousticValuePair<T>(
                    anchoredProperty,
                    translatorEnumerator.Current,
                    !inputNeedsTranslation ?
                        inputEnumerator.Current
                        : (anchoredProperty == AnchoredAcousticProperty.Acoustic)
                            ? translatorEnumerator.Current.ConvertDigitalToAcoustic(inputEnumerator.Current)
                            : translatorEnumerator.Current.ConvertAcousticToDigital(inputEnumerator.Current));
                result.Add(newPair);
            }

            // Catches leftover translators, which the loop alone cannot detect because it stops as
            // soon as the input runs out.
            if (translatorEnumerator.MoveNext())
            {
                throw new InvalidOperationException("Unable to build AcousticValuePairCollection, input length does not match translator length.");
            }

            // The pairs are built eagerly into a List, so every conversion and the length check
            // have already run before the caller enumerates the result.
            return result;
        }
    }
}
