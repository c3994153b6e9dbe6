/*
 * Wraps a CYNORIA bool translator behind the double-based ITranslator: non-zero inputs become true
 * and the bool result comes back as 1 or 0, so 0.3 is read as true. The sign flag is read once, at
 * construction.
 */
using CYNORIA.Translators;
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    internal class BoolTranslatorAdapter : ITranslator
    {
        private readonly CYNORIA.Translators.ITranslator<bool> _boolTranslator;

        public BoolTranslatorAdapter(CYNORIA.Translators.ITranslator<bool> boolTranslator)
        {
            _boolTranslator = boolTranslator;
            ImpliedNegative = boolTranslator.SignBitAssumed;
        }

        public double ParamToDsp(double paramValue) => Convert.ToDouble(_boolTranslator.ParamToDsp(Convert.ToBoolean(paramValue)));

        public double DspToParam(double dspValue) => Convert.ToDouble(_boolTranslator.DspToParam(Convert.ToBoolean(dspValue)));

        public bool ImpliedNegative { get; }

        public bool IsLinear => true;
    }
}
