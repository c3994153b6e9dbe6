/*
 * Wraps a CYNORIA int translator behind the double-based ITranslator. Inputs go through
 * Convert.ToInt32, which rounds halves to even (2.5 becomes 2, 3.5 becomes 4) and throws
 * OverflowException outside the int range; results come back as doubles.
 */
using CYNORIA.Translators;
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    internal class IntTranslatorAdapter : ITranslator
    {
        private readonly CYNORIA.Translators.ITranslator<int> _intTranslator;

        public IntTranslatorAdapter(CYNORIA.Translators.ITranslator<int> intTranslator)
        {
            _intTranslator = intTranslator;
            ImpliedNegative = intTranslator.SignBitAssumed;
        }

        public double ParamToDsp(double paramValue) => Convert.ToDouble(_intTranslator.ParamToDsp(Convert.ToInt32(paramValue)));

        public double DspToParam(double dspValue) => Convert.ToDouble(_intTranslator.DspToParam(Convert.ToInt32(dspValue)));

        public bool ImpliedNegative { get; }

        public bool IsLinear => _intTranslator.IsLinear();
    }
}
