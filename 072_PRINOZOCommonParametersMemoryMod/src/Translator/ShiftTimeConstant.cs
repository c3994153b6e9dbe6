/*
 * Maps a time constant p to 1 - exp(-1 / (p * 500)), where 500 is 16000 / 32, and passes that
 * through BinaryConversions.ToBinaryShift; DspToParam undoes each step in reverse order. For p = 1
 * the value before the shift step is about 0.002.
 */
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class ShiftTimeConstant : ITranslator
    {
        private const double RoxoSampleRateFrequencyDefault = 16000;
        private const double RoxoEnvelopeDecimation = 32;

        public double ParamToDsp(double paramValue)
        {
            paramValue = 1 - Math.Exp(-1 / (paramValue * (RoxoSampleRateFrequencyDefault / RoxoEnvelopeDecimation)));
            paramValue = BinaryConversions.ToBinaryShift(paramValue);
            return paramValue;
        }

        public double DspToParam(double dspValue)
        {
            double retVal = dspValue;
            retVal = BinaryConversions.FromBinaryShift(retVal);
            retVal = 1 - retVal;
            retVal = Math.Log(retVal);

            // A non-negative logarithm means the unshifted value was zero or below, which has no
            // positive time constant, so it throws.
            if (retVal >= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(dspValue), dspValue, "Value could not be translated.");
            }

            return -1 / retVal / (RoxoSampleRateFrequencyDefault / RoxoEnvelopeDecimation);
        }

        public bool ImpliedNegative => false;

        public bool IsLinear => false;
    }
}
