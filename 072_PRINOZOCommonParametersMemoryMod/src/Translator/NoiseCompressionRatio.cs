/*
 * Reads a stored value d back as 1 / (1 + d), e.g. 0.5 for d = 1; the forward direction always
 * throws.
 */
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class NoiseCompressionRatio : ITranslator
    {
        public double ParamToDsp(double paramValue) => throw new NotImplementedException();

        public double DspToParam(double dspValue)
        {
            // d = -1 would divide by zero, so 100 is returned instead.
            if (dspValue is -1)
            {
                return 100;
            }

            return -1 / (-1 - dspValue);
        }

        public bool ImpliedNegative => false;

        public bool IsLinear => false;
    }
}
