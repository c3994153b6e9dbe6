/*
 * Same mapping as ShiftTimeConstant with k = 16000 / 136, about 117.6, but with explicit cases at
 * the edges.
 */
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class StatisticsShiftTimeConstant : ITranslator
    {
        private const double RoxoSampleRateFrequencyDefault = 16000;
        private const double RoxoStatisticsDecimationDefault = 136;

        public double ParamToDsp(double paramValue)
        {
            if (paramValue > 0)
            {
                paramValue = 1 - Math.Exp(-1 / (paramValue * (RoxoSampleRateFrequencyDefault / RoxoStatisticsDecimationDefault)));
                return BinaryConversions.ToBinaryShift(paramValue);
            }

            // Zero passes straight through without the shift step; negative inputs and NaN reach
            // the throw.
            if (paramValue == 0)
            {
                return paramValue;
            }

            throw new ArgumentOutOfRangeException(nameof(paramValue), paramValue, "Value could not be translated.");
        }

        public double DspToParam(double dspValue)
        {
            double retVal;
            retVal = BinaryConversions.FromBinaryShift(dspValue);
            retVal = 1 - retVal;
            // An unshifted value of 1 or more leaves 1 - x non-positive, which has no logarithm,
            // so 0 is returned.
            if (retVal > 0)
            {
                retVal = Math.Log(retVal);
                if (retVal < 0)
                {
                    return -1 / retVal / (RoxoSampleRateFrequencyDefault / RoxoStatisticsDecimationDefault);
                }

                // Reached when the unshifted value is 0 or below, since the logarithm is then
                // non-negative.
                throw new ArgumentOutOfRangeException(nameof(dspValue), dspValue, "Value could not be translated.");
            }

            return 0;
        }

        public bool ImpliedNegative => false;

        public bool IsLinear => false;
    }
}
