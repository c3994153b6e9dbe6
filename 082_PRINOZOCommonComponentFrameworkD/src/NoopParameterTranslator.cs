/*
 * Identity translators for single values and for sequences: values pass between digital and
 * acoustic form unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Provides a one-to-one 'translation' between Acoustic and Digital values. Useful for passing 'straight-through' values.
    /// </summary>
    /// <typeparam name="T">Value Type</typeparam>
    public class NoopParameterTranslator<T> : AcousticParameterTranslator<T>
    {
        /// <summary>
        /// Passes a ParameterIdentifier named NotUsed to the base constructor, which requires one.
        /// </summary>
        public NoopParameterTranslator() : base(new ParameterIdentifier("NotUsed"))
        {
        }

        public override T ConvertDigitalToAcoustic(T digitalValue)
        {
            // Returns the argument itself.
            return digitalValue;
        }

        public override T ConvertAcousticToDigital(T acousticValue)
        {
            return acousticValue;
        }       
    }

    /// <summary>
    /// Performs a 'noop' translation between Acoustic and Digital values.
    /// </summary>
    /// <typeparam name="T">The type of data to convert.</typeparam>
    public class NoopParameterCollectionTranslator<T> : AcousticParameterCollectionTranslator<T>
    {
        public NoopParameterCollectionTranslator() : base(new ParameterIdentifier("NotUsed"))
        {
        }

        internal override IEnumerable<AcousticValuePair<T>> CreatePairFromDigitalValue(IEnumerable<T> digitalValue, 
            AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Digital)
        {
            // Select is deferred, so the pairs are built only when the result is enumerated. Each
            // enumeration builds new pairs, and each pair gets its own NoopParameterTranslator.
            return digitalValue.Select(dv => 
                new AcousticValuePair<T>(anchoredProperty, new NoopParameterTranslator<T>(), dv, null));
        }

        internal override IEnumerable<AcousticValuePair<T>> CreatePairFromAcousticValue(IEnumerable<T> acousticValue,
            AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic)
        {
            // Same as CreatePairFromDigitalValue, except that the default anchor is Acoustic.
            return acousticValue.Select(av =>
                new AcousticValuePair<T>(anchoredProperty, new NoopParameterTranslator<T>(), av, null));
        }

        public override IEnumerable<T> ConvertDigitalToAcoustic(IEnumerable<T> digitalValue)
        {
            // Returns the same sequence object rather than a copy, so later changes to it show
            // through.
            return digitalValue;
        }

        public override IEnumerable<T> ConvertAcousticToDigital(IEnumerable<T> acousticValue)
        {
            return acousticValue;
        }
    }
}
