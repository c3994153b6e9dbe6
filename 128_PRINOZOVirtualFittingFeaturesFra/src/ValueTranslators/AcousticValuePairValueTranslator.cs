/*
 * Reads one value out of an acoustic-value pair. It returns the anchored value when no target
 * property is given, the digital value when the target is Digital, and the acoustic value
 * otherwise. The translation never changes.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class AcousticValuePairValueTranslator<TValue> : IValueTranslator<IAcousticValuePair<TValue>, TValue>
    {
        private readonly AnchoredAcousticProperty? _targetAcousticProperty;

        public AcousticValuePairValueTranslator(
            AnchoredAcousticProperty? targetAcousticProperty = null
        )
        {
            _targetAcousticProperty = targetAcousticProperty;
        }

        public TValue Translate(IAcousticValuePair<TValue> value) =>
            GetValueFromTargetAcousticPropertyOrAnchoredProperty(value);

        public event EventHandler TranslationChanged
        {
            // Handlers are discarded and never called, since the result depends only on the pair
            // passed in.
            add { }
            remove { }
        }

        private TValue GetValueFromTargetAcousticPropertyOrAnchoredProperty(
            IAcousticValuePair<TValue> value
        )
        {
            // Without a target the pair's own anchoring decides which value is returned.
            if (!_targetAcousticProperty.HasValue)
            {
                return value.AnchoredValue;
            }

            // Any target other than Digital reads AcousticValue.
            return _targetAcousticProperty.Value != AnchoredAcousticProperty.Digital
                ? value.AcousticValue
                : value.DigitalValue;
        }
    }
}
