/*
 * Passes values through unchanged in both directions; Common returns the instance kept in _common,
 * set up through ThreadSafe.LazyInit.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class IdentityTranslator : ITranslator
    {
        public virtual bool ImpliedNegative => false;

        public double ParamToDsp(double paramValue) => paramValue;

        public double DspToParam(double dspValue) => dspValue;

        private static IdentityTranslator _common;
        public static IdentityTranslator Common => ThreadSafe.LazyInit(ref _common);
        public bool IsLinear => true;
    }
}
