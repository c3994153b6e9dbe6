/*
 * Wraps a CYNORIA uint translator behind the double-based ITranslator. Convert.ToUInt32 rounds
 * halves to even, so 2.5 becomes 2, and throws OverflowException when the rounded value leaves the
 * uint range, e.g. for -1; the sign flag is read once at construction.
 */
using CYNORIA.Translators;
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    internal class UIntTranslatorAdapter : ITranslator
    {
        private readonly CYNORIA.Translators.ITranslator<uint> _uintTranslator;

        public UIntTranslatorAdapter(CYNORIA.Translators.ITranslator<uint> uintTranslator)
        {
            _uintTranslator = uintTranslator;
            ImpliedNegative = uintTranslator.SignBitAssumed;
        }

        public double ParamToDsp(double paramValue) => Convert.ToDouble(_uintTranslator.ParamToDsp(Convert.ToUInt32(paramValue)));

        public double DspToParam(double dspValue) => Convert.ToDouble(_uintTranslator.DspToParam(Convert.ToUInt32(dspValue)));

        public bool ImpliedNegative { get; }

        public bool IsLinear => _uintTranslator.IsLinear();
    }
}
