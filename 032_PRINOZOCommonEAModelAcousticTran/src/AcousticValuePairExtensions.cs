using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using JetBrains.Annotations;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    /// <summary>
    /// Extension methods to easily create AcousticValuePairs when the translator has been created already.
    /// Be very careful, as these are not as efficient as creating a translator first and reusing the translator.
    /// </summary>
    public static class AcousticValuePairExtensions
    {
        /// <summary>
        /// Create an AcousticValuePair for the specified parameter using an Anchored Value Pair and the IElectroAcousticModel.
        /// </summary>
        /// <param name="ravp">The anchored value pair that will be converted to an AcousticValuePair for the specified parameter.</param>
        /// <param name="eaModel">The EAModel, from which the AcousticValuePairGenerator component will retrieved.</param>
        /// <param name="parameterIdentifier">The parameter identifier for the parameter of interest.</param>
        /// <returns></returns>
        [NotNull]
        public static IAcousticValuePair<T> ToAcousticValuePair<T>([NotNull] this IReadOnlyAcousticValuePair<T> ravp,
            [NotNull] IElectroAcousticModel eaModel, ParameterIdentifier parameterIdentifier)
        {
            // The generator is looked up again on every call, which is why reusing one translator
            // directly costs less.
            IAcousticValuePairGenerator generator = eaModel.GetComponent<IAcousticValuePairGenerator>();
            if (generator == null)
            {
                throw new InvalidOperationException(
                    "Cannot find a component which implements IAcousticValuePairGenerator.  You are probably missing the Factory which creates this.");
            }

            // An acoustic-anchored pair is rebuilt from its acoustic side, and every other
            // anchoring from its digital side.
            if (ravp.AnchoredProperty == AnchoredAcousticProperty.Acoustic)
            {
                // The generator returns null when the parameter has no translator, so the cast
                // yields null despite the NotNull mark.
                return
                    (IAcousticValuePair<T>)
                    generator.GenerateAcousticValuePairFromAcoustic(eaModel, parameterIdentifier, ravp.AcousticValue);
            }

            // ReSharper disable once RedundantCast    ==> without the cast, there's an Ambiguity Error.
            return
                (IAcousticValuePair<T>)
                generator.GenerateAcousticValuePairFromDigital(eaModel, parameterIdentifier, ravp.DigitalValue);
        }
    }
}
