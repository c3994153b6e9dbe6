/*
 * Adapts the object-typed translator API to translators whose parameter values are sequences of T.
 * Each object override turns its argument into an IEnumerable<T> with ToEnumerable and forwards it
 * to the matching typed abstract member, which subclasses implement. ParameterType reports
 * IEnumerable<T>, so callers see the collection type rather than the element type. An argument
 * that is not an IEnumerable is rejected with ArgumentException before any conversion runs.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public abstract class AcousticParameterCollectionTranslator<T> : AcousticParameterTranslator
    {
        public AcousticParameterCollectionTranslator(ParameterIdentifier parameterIdentifier)
            : base(parameterIdentifier)
        {
        }

        #region Overrides
        // Overrides
        public override Type ParameterType { get { return typeof(IEnumerable<T>); } }

        /// <summary>
        /// The anchor defaults to Digital here, whereas the matching override in the single-value
        /// translator defaults to Acoustic.
        /// </summary>
        public override object CreatePairFromDigitalValue(object digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Digital)
        {
            return CreatePairFromDigitalValue(ToEnumerable(digitalValue), anchoredProperty);
        }
        public override object CreatePairFromAcousticValue(object acousticValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic)
        {
            return CreatePairFromAcousticValue(ToEnumerable(acousticValue), anchoredProperty);
        }
        internal override object ConvertAcousticToDigital(object acousticValue)
        {
            return ConvertAcousticToDigital(ToEnumerable(acousticValue));
        }
        internal override object ConvertDigitalToAcoustic(object digitalValue)
        {
            return ConvertDigitalToAcoustic(ToEnumerable(digitalValue));
        }
        #endregion // Overrides

        #region Specific Converted Input/Output Type Members
        // Specific Converted Input/Output Type
        internal abstract IEnumerable<AcousticValuePair<T>> CreatePairFromDigitalValue(IEnumerable<T> digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Digital);
        internal abstract IEnumerable<AcousticValuePair<T>> CreatePairFromAcousticValue(IEnumerable<T> acousticValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic);
        public abstract IEnumerable<T> ConvertDigitalToAcoustic(IEnumerable<T> digitalValue);
        public abstract IEnumerable<T> ConvertAcousticToDigital(IEnumerable<T> acousticValue);

        /// <summary>
        /// Any IEnumerable is accepted, including non-generic ones. Its elements are typed through
        /// ConvertToTypedEnumerable and copied into an array, so the subclass receives a sequence
        /// it can enumerate more than once. Later changes to the caller's collection do not reach
        /// it.
        /// </summary>
        private static IEnumerable<T> ToEnumerable(object acousticOrDigitalValue)
        {
            var enumerableParameter = acousticOrDigitalValue as IEnumerable;
            if (enumerableParameter == null)
            {
                throw new ArgumentException(
                    FormattableString.Invariant($"Unexpected object of type {acousticOrDigitalValue.GetType().FullName}, IEnumerable expected."));
            }

            return enumerableParameter.ConvertToTypedEnumerable<T>().ToArray();
        }
        #endregion //Specific Converted Input/Output Type
    }
}
