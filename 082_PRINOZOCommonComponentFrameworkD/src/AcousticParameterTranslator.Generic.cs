/*
 * Specializes the translator for a single value of type T. The object-typed overrides cast their
 * argument to T through CastToT. They then forward either to the abstract typed conversions or to
 * the pair builders. The pair builders decide whether to store the input as the anchor or to
 * convert it into the anchored frame first.
 */
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public abstract class AcousticParameterTranslator<T> : AcousticParameterTranslator
    {
        public AcousticParameterTranslator(ParameterIdentifier parameterIdentifier)
            : base(parameterIdentifier)
        {
        }

        #region Overrides
        // Overrides
        public override Type ParameterType { get { return typeof(T); } }

        internal override object ConvertDigitalToAcoustic(object digitalValue)
        {
            return ConvertDigitalToAcoustic(CastToT(digitalValue));
        }
        internal override object ConvertAcousticToDigital(object acousticValue)
        {
            return ConvertAcousticToDigital(CastToT(acousticValue));
        }

        /// <summary>
        /// Defaults the anchor to Acoustic, so without an explicit argument a digital input is
        /// converted to acoustic before it is stored.
        /// </summary>
        public override object CreatePairFromDigitalValue(object digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic)
        {
            return CreatePairFromDigitalValue(CastToT(digitalValue), anchoredProperty);
        }
        public override object CreatePairFromAcousticValue(object acousticValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic)
        {
            return CreatePairFromAcousticValue(CastToT(acousticValue), anchoredProperty);
        }
        #endregion //Overrides

        #region Specific Converted Input/Output Type Members
        // Specific Converted Input/Output Type
        public abstract T ConvertDigitalToAcoustic(T digitalValue);
        public abstract T ConvertAcousticToDigital(T acousticValue);

        /// <summary>
        /// Any failure of the cast is rethrown as InvalidCastException. Its message names the
        /// value, its runtime type and ParameterType, and the original exception is kept as the
        /// inner one.
        /// </summary>
        private T CastToT(object parameterValue)
        {
            try {
                return (T)parameterValue; }
            catch (Exception ex) {
                throw new InvalidCastException(
                    FormattableString.Invariant($"Cannot cast parameter value {parameterValue} from {parameterValue.GetType()} to {ParameterType}."),
                    ex); }
        }
        #endregion // Specific Converted Input/Output Type Members

        #region Specific Converted Input/Output Pair Type
        // Specific Converted Input/Output Type
        internal AcousticValuePair<T> CreatePairFromDigitalValue
            (T digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic)
        {
            // A digital input is kept as is when the pair is anchored to Digital. For any other
            // anchor it passes through ConvertDigitalToAcoustic, so the stored value is in the
            // pair's anchored frame.
            return new AcousticValuePair<T>(
                anchoredProperty,
                this,
                anchoredProperty == AnchoredAcousticProperty.Digital
                    ? digitalValue
                    : ConvertDigitalToAcoustic(digitalValue));
        }
        internal AcousticValuePair<T> CreatePairFromAcousticValue(
            T acousticValue,
            AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic)
        {
            // Mirrors the digital case: an acoustic input is kept when the pair is anchored to
            // Acoustic, and otherwise it is converted by ConvertAcousticToDigital.
            return new AcousticValuePair<T>(
                anchoredProperty,
                this,
                anchoredProperty == AnchoredAcousticProperty.Acoustic
                    ? acousticValue
                    : ConvertAcousticToDigital(acousticValue));
        }
        #endregion // Specific Converted Input/Output Pair Type
    }
}
