/*
 * Base for all parameter translators. It ties a translator to a ParameterIdentifier and exposes
 * the value type the translator handles. It also declares object-typed conversions and pair
 * builders for subclasses to implement, and lets derived classes announce translation changes
 * through an event.
 */
using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public abstract class AcousticParameterTranslator : IAcousticParameterTranslator
    {
        #region Constructors
        public AcousticParameterTranslator(ParameterIdentifier parameterIdentifier)
        {
            // Assigned only here; the private setter keeps the identifier from being replaced by
            // code outside the class.
            AssociatedParameterIdentifier = parameterIdentifier;
        }
        #endregion // Constructors

        #region Translator Members
        // Translator
        public ParameterIdentifier AssociatedParameterIdentifier { get; private set; }

        public abstract Type ParameterType { get; }

        /// <summary>
        /// Notifies of a change in the translation of this parameter itself, not the value that is forced to adhere to a translation.
        /// </summary>
        public event EventHandler TranslationChanged;

        public abstract object CreatePairFromDigitalValue(object digitalValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic);
        public abstract object CreatePairFromAcousticValue(object acousticValue, AnchoredAcousticProperty anchoredProperty = AnchoredAcousticProperty.Acoustic);

        internal abstract object ConvertDigitalToAcoustic(object digitalValue);
        internal abstract object ConvertAcousticToDigital(object acousticValue);
        #endregion // Translator Members

        #region Utility Members for derived classes
        // For derived classes
        protected void OnTranslationChanged()
        {
            // With no subscribers the event is null, and nothing is raised.
            TranslationChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion // Utility Members for derived classes
    }
}
