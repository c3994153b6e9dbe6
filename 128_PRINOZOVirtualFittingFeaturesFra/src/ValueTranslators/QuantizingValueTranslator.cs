using System;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    /// <summary>
    /// Provides a way to set quantization on a parameter. Make sure the parameter value provider is whatever you want it to be
    /// BEFORE attaching this quantizer. At that point it will be quantized in the quantization bin size given.
    /// </summary>
    public class QuantizingValueTranslator<TValue> : IValueTranslator<TValue, TValue>
    {
        private readonly ISingleParameterValueQuantizer<TValue> _parameterValueQuantizer;

        public QuantizingValueTranslator(ISingleParameterValueQuantizer<TValue> parameterValueQuantizer)
        {
            _parameterValueQuantizer = parameterValueQuantizer.ThrowIfNull(nameof(parameterValueQuantizer));
        }

        public TValue Translate(TValue value)
        {
            // Every value that passes through is quantized with no other change.
            return _parameterValueQuantizer.Quantize(value);
        }

        /// <summary>
        /// Quantization is fixed, so no change is ever raised.
        /// </summary>
        public event EventHandler TranslationChanged
        {
            add { }
            remove { }
        }
    }
}
